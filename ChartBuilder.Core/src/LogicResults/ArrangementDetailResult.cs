/*
 * Result wrapper whose Payload is a single Arrangement.
 */
using ChartBuilder.Core.Domain.Arrangements;

namespace ChartBuilder.Core.LogicResults
{
    public class ArrangementDetailResult : LogicResult<Arrangement>
    {
    }
}
