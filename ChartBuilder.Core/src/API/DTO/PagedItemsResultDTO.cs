using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class PagedItemsResultDTO<T> : ApiResultDTO
    {
        public PagedItemsResultDTO()
        {
            Items = new List<T>();
        }

        public IList<T> Items { get; set; }
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
    }
}
