/*
 * Result wrapper whose Payload holds one RehearsalMix SongDetails.
 */
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.LogicResults
{
    public class RehearsalMixSongDetailsResult : LogicResult<SongDetails>
    {
    }
}
