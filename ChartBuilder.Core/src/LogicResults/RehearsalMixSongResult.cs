/*
 * Result wrapper whose Payload holds a single Song.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class RehearsalMixSongResult : LogicResult<Song>
    {
    }
}
