/*
 * Paged result whose Payload is a list of Artist, starting empty.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class ArtistListResult : PagedListResult<Artist>
    {
    }
}
