/*
 * Base for paged list results. Payload starts as an empty list, and the page number and both
 * totals are plain integers that start at 0 until filled in.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class PagedListResult<T> : LogicResult<List<T>>
    {
        public PagedListResult()
        {
            Payload = new List<T>();
        }
        
        public int PageNumber { get; set; }
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }
    }
}
