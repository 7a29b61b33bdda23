/*
 * Holds a reconnection policy as two time spans, a total time limit and a retry interval, both
 * still settable after construction.
 */
using System;

namespace ChartBuilder.Core.Services
{
    public class ReconnectStrategy
    {
        public ReconnectStrategy(TimeSpan maxReconnectTime, TimeSpan reconnectionInterval)
        {
            MaxReconnectionTime = maxReconnectTime;
            ReconnectionInterval = reconnectionInterval;
        }
        public TimeSpan MaxReconnectionTime { get; set; }
        public TimeSpan ReconnectionInterval { get; set; }

        /// <summary>
        /// Builds a new instance on each call (two minutes, ten seconds), so changing one caller's
        /// properties leaves later defaults unchanged.
        /// </summary>
        public static ReconnectStrategy Default()
        {
            return new ReconnectStrategy(TimeSpan.FromMinutes(2), TimeSpan.FromSeconds(10));
        }
    }
}
