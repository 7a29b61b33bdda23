/*
 * Result listing ServiceType entries. The constructor presets an empty list, so Payload starts
 * non-null.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class ServiceTypeListResult : LogicResult<List<ServiceType>>
    {
        public ServiceTypeListResult()
        {
            Payload = new List<ServiceType>();
        }
    }
}
