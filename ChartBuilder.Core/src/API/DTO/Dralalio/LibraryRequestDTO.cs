/*
 * Paged library search request; unlike the album and artist requests, its filter, order and sort
 * direction stay settable after construction, and the first two go out under the filter and order
 * keys.
 */
using ChartBuilder.Core.Domain;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class LibraryRequestDTO : PagedListSearchRequestDTO
    {
        public LibraryRequestDTO(string search)
            : base(search)
        {
        }

        [JsonProperty("filter")]
        public LibraryFilterType LibraryFilterType { get; set; }
        [JsonProperty("order")]
        public SearchOrder SearchOrder { get; set; }
        public DralalioSearchSortDirection SortDirection { get; set; }
    }
}
