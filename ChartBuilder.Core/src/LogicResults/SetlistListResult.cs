/*
 * Result listing SetlistLite entries, created with an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class SetlistListResult : LogicResult<List<SetlistLite>>
    {
        public SetlistListResult()
        {
            Payload = new List<SetlistLite>();
        }
    }
}
