/*
 * Paged song search request. The search text goes to the base class, while order, sort direction
 * and the chart-only flag are fixed at construction. The album, artist, theme and genre filters
 * stay null unless set, and SearchOrder is written as JSON "order".
 */
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongListRequestDTO : PagedListSearchRequestDTO
  {
    public SongListRequestDTO(string search, SearchOrder searchOrder, DralalioSearchSortDirection sortDirection, bool onlySongsWithCharts) : base(search)
    {
      SearchOrder = searchOrder;
      SortDirection = sortDirection;
      OnlyWithCharts = onlySongsWithCharts;
    }

    public int? AlbumID { get; set; }
    public int? ArtistID { get; set; }
    public int? ThemeID { get; set; }
    public int? GenreID { get; set; }
    public bool OnlyWithCharts { get; }

    [JsonProperty("order")]
    public SearchOrder SearchOrder { get; }
    public DralalioSearchSortDirection SortDirection { get; }
  }
}
