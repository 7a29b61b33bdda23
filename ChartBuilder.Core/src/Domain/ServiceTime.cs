/*
 * Holds a service's start and end times of day and formats them as a short-time range, such as
 * "9:00 AM - 10:30 AM" under en-US culture.
 */
using System;

namespace ChartBuilder.Core.Domain
{
    public class ServiceTime
    {
        public ServiceTime()
        {
        }

        public int ID { get; set; }

        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        public override string ToString()
        {
            return $"{DateTime.Today + StartTime:t} - {DateTime.Today + EndTime:t}";
        }
    }
}
