/*
 * Result listing PurchasedChart entries. The constructor presets an empty list, so Payload starts
 * non-null.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class PurchasedChartListResult : LogicResult<List<PurchasedChart>>
    {
        public PurchasedChartListResult()
        {
            this.Payload = new List<PurchasedChart>();
        }
    }
}
