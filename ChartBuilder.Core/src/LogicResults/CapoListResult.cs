/*
 * Result listing Capo values, created with an empty list as Payload.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class CapoListResult : LogicResult<List<Capo>>
    {
        public CapoListResult()
        {
            Payload = new List<Capo>();
        }
    }
}
