/*
 * Stores an album identifier and turns it into a one-entry string dictionary for page navigation.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ChartBuilder.XForms.Pages
{
    public class AlbumPageNavigationArgs
    {
        public AlbumPageNavigationArgs(int albumID)
        {
            AlbumID = albumID;
        }

        public int AlbumID { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // The key comes from nameof, so renaming AlbumID also renames the key.
            return new Dictionary<string, string>
            {
                { nameof(AlbumID), AlbumID.ToString(CultureInfo.InvariantCulture) }
            };
        }
    }
}
