/*
 * Paged artist search request: the search text goes to the base class, while ordering and sort
 * direction are fixed here at construction.
 */
using ChartBuilder.Core.Domain;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class ArtistListRequestDTO : PagedListSearchRequestDTO
    {
        public ArtistListRequestDTO(string search,
            SearchOrder searchOrder,
            DralalioSearchSortDirection sortDirection) 
            :base(search)
        {
            SearchOrder = searchOrder;
            SortDirection = sortDirection;
        }
        /// <summary>
        /// Sent under the order key, as LibraryRequestDTO also does.
        /// </summary>
        [JsonProperty("order")]
        public SearchOrder SearchOrder { get; }
        public DralalioSearchSortDirection SortDirection { get; }

    }
}
