/*
 * Result listing TimeSignature entries. The constructor presets an empty list, so Payload starts
 * non-null.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class TimeSignatureListResult : LogicResult<List<TimeSignature>>
    {
        public TimeSignatureListResult()
        {
            Payload = new List<TimeSignature>();
        }
    }
}
