namespace ChartBuilder.Core.API.DTO
{
    public class PagedListSearchRequestDTO
    {
        public PagedListSearchRequestDTO(string search)
        {
            Search = search;
        }

        public string Search { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
