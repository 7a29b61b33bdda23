/*
 * Describes a kind of service by ID and title, with projected and streamed flags and the service
 * times it runs at.
 */
using System.Collections;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class ServiceType
    {
        public ServiceType()
        {

        }

        public int ID { get; set; }
        public string Title { get; set; }

        public bool Projected { get; set; }

        public bool Streamed { get; set; }

        public IEnumerable<ServiceTime> ServiceTimes { get; set; }
    }
}
