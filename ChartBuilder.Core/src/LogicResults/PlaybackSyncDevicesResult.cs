/*
 * Result listing PlaybackDevice entries. The constructor presets an empty list, so Payload starts
 * non-null.
 */
using ChartBuilder.Core.Services;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class PlaybackSyncDevicesResult : LogicResult<List<PlaybackDevice>>
    {
        public PlaybackSyncDevicesResult()
        {
            Payload = new List<PlaybackDevice>();
        }
    }
}
