/*
 * Result listing CloudChart entries; the constructor presets an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class CloudChartListResult : LogicResult<List<CloudChart>>
    {
        public CloudChartListResult()
        {
            Payload = new List<CloudChart>();
        }
    }
}
