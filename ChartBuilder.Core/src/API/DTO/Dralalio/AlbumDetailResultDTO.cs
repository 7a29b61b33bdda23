/*
 * Album detail returned by the API, with artist text, images and its songs; Songs starts as an
 * empty list rather than null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumDetailResultDTO : ApiResultDTO
    {
        public AlbumDetailResultDTO()
        {
            Songs = new List<AlbumSongDTO>();
        }

        public int AlbumID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string ArtistBio { get; set; }
        public string ImageURLThumb { get; set; }
        public string ImageURLFull { get; set; }
        public List<AlbumSongDTO> Songs { get; set; }
    }
}
