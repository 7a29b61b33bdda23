/*
 * One page of setlist people with paging totals; People starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistPeopleResultDTO : ApiResultDTO
    {
        public SetlistPeopleResultDTO()
        {
            People = new List<SetlistPersonDTO>();
        }

        public List<SetlistPersonDTO> People { get; set; }
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
    }
}
