/*
 * Paged album search request: the base class takes the search text, and this adds ordering, sort
 * direction and an optional artist filter.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumListRequestDTO : PagedListSearchRequestDTO
    {
        /// <summary>
        /// artistID is optional and stays null when the caller omits it.
        /// </summary>
        public AlbumListRequestDTO(string search,
            SearchOrder searchOrder,
            DralalioSearchSortDirection sortDirection,
            int? artistID = null)
            :base(search)
        {
            ArtistID = artistID;
            SearchOrder = searchOrder;
            SortDirection = sortDirection;
        }

        public int? ArtistID { get; }
        public SearchOrder SearchOrder { get; }
        public DralalioSearchSortDirection SortDirection { get; }
    }
}
