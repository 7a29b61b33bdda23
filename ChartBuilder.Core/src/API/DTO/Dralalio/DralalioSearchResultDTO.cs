/*
 * Combined search result holding artists, albums and songs, each typed as IList and started as an
 * empty List, so a new instance has no null collections.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class DralalioSearchResultDTO : ApiResultDTO
    {
        public DralalioSearchResultDTO()
        {
            Artists = new List<ArtistDTO>();
            Albums = new List<AlbumDTO>();
            Songs = new List<SongDTO>();
        }
        public IList<ArtistDTO> Artists { get; set; }
        public IList<AlbumDTO> Albums { get; set; }
        public IList<SongDTO> Songs { get; set; }
    }
}
