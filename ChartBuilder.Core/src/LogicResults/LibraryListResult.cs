/*
 * Paged result whose Payload is a list of LibrarySong, starting empty.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class LibraryListResult : PagedListResult<LibrarySong>
    {
    }
}
