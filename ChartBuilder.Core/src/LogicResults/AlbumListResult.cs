/*
 * Paged result whose Payload is a list of Album, starting empty.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class AlbumListResult : PagedListResult<Album>
    {
    }
}
