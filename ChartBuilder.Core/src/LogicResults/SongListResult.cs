/*
 * Result listing Song entries, created with an empty Payload list.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class SongListResult : LogicResult<List<Song>>
    {
        public SongListResult()
        {
            Payload = new List<Song>();
        }
    }
}
