/*
 * Holds one album's metadata and its songs; the constructor starts Songs as an empty list, so
 * callers can add to it without creating it first.
 */
using ChartBuilder.Core.Interfaces;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class AlbumDetail : IIdentity<int>
    {
        public AlbumDetail()
        {
            Songs = new List<AlbumSong>();
        }

        public int ID { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }
        public string ArtistBio { get; set; }
        public string ImageURLThumb { get; set; }
        public string ImageURLFull { get; set; }

        public List<AlbumSong> Songs { get; set; }
       
    }
}
