/*
 * Request for one album's details, keyed by an ID fixed at construction.
 */
namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumDetailRequestDTO
    {
        public AlbumDetailRequestDTO(int albumID)
        {
            AlbumID = albumID;
        }

        public int AlbumID { get; }
    }
}
