/*
 * Result listing Song entries, created with an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class RehearsalMixSongListResult : LogicResult<List<Song>>
    {
        public RehearsalMixSongListResult()
        {
            Payload = new List<Song>();
        }
    }
}
