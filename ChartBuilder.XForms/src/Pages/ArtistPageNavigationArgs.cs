/*
 * Holds an artist's ID, name and image URL, fixed at construction, and turns them into a string
 * dictionary keyed by property name.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ChartBuilder.XForms.Pages
{
    public class ArtistPageNavigationArgs
    {
        public ArtistPageNavigationArgs(int artistID, string artistName, string artistImageUrl)
        {
            ArtistID = artistID;
            ArtistName = artistName;
            ArtistImageUrl = artistImageUrl;
        }

        public int ArtistID { get; }
        public string ArtistName { get; }
        public string ArtistImageUrl { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // Invariant culture keeps the ID as plain digits, so 1234 becomes "1234" on any
            // locale; name and URL go in unchanged, even if null.
            return new Dictionary<string, string>()
            {
                { "ArtistID", ArtistID.ToString(CultureInfo.InvariantCulture) },
                { "ArtistName", ArtistName },
                { "ArtistImageUrl", ArtistImageUrl }
            };
        }
    }
}
