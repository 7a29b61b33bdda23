/*
 * Discovery result grouping top songs, new releases, top artists and top albums, each paired by
 * name with a count in DiscoveryRequestDTO; all four lists start empty rather than null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class DiscoveryResultDTO : ApiResultDTO
    {
        public DiscoveryResultDTO()
        {
            TopSongs = new List<SongDTO>();
            NewReleases = new List<SongDTO>();
            TopArtists = new List<ArtistDTO>();
            TopAlbums = new List<AlbumDTO>();
        }
        public List<SongDTO> TopSongs { get; set; }
        public List<SongDTO> NewReleases { get; set; }
        public List<ArtistDTO> TopArtists { get; set; }
        public List<AlbumDTO> TopAlbums { get; set; }
    }
}
