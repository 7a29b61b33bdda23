/*
 * Result wrapper whose Payload carries a single AlbumDetail.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class AlbumDetailResult : LogicResult<AlbumDetail>
    {
    }
}
