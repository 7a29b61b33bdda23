/*
 * Groups discovery lists of top songs, artists and albums plus new releases, and each list starts
 * empty so readers need no null checks.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class DralalioDiscoveryResult
    {
        public List<Song> TopSongs { get; set; }
        public List<Artist> TopArtists { get; set; }
        public List<Album> TopAlbums { get; set; }
        public List<Song> NewReleases { get; set; }
 
        public DralalioDiscoveryResult()
        {
            TopSongs = new List<Song>();
            NewReleases = new List<Song>();
            TopArtists = new List<Artist>();
            TopAlbums = new List<Album>();
        }
    }
}
