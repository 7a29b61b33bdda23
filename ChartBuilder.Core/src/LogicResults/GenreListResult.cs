/*
 * Paged result whose Payload is a list of Genre, starting empty.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class GenreListResult : PagedListResult<Genre>
    {
    }
}
