/*
 * Paged search over a setlist's people: the setlist ID goes to the base request, while page
 * number, page size and search text are kept here and stay settable.
 */
namespace ChartBuilder.Core.API.DTO
{
    public class SetlistPeopleRequestDTO : SetlistRequestDTO
    {
        public SetlistPeopleRequestDTO(int setlistID, int pageNumber, int pageSize, string search)
            : base(setlistID)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
            Search = search;
        }

        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string Search { get; set; }
    }
}
