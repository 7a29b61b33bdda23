/*
 * Holds song, artist and album search matches, each starting as an empty list so an empty search
 * gives lists rather than nulls.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class DralalioSearchResult
    {
        public List<Song> Songs { get; set; }
        public List<Artist> Artists { get; set; }
        public List<Album> Albums { get; set; }
 
        public DralalioSearchResult()
        {
            Songs = new List<Song>();
            Artists = new List<Artist>();
            Albums = new List<Album>();
        }
    }
}
