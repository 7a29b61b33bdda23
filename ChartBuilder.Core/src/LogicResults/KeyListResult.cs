/*
 * Result listing Domain.Key values, created with an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class KeyListResult : LogicResult<List<Domain.Key>>
    {
        public KeyListResult ()
        {
            Payload = new List<Domain.Key>();
        }
    }
}
