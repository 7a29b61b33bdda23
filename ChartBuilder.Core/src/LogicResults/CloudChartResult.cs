/*
 * Result wrapper whose Payload is a single Chart.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class CloudChartResult : LogicResult<Chart>
    {
    }
}
