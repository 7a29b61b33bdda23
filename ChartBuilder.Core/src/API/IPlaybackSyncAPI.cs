/*
 * Async contract with a single call that discovers playback devices for sync.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.API
{
    public interface IPlaybackSyncAPI
    {
        Task<PlaybackSyncDiscoverResultDTO> DiscoverPlaybackDevicesAsync();
    }
}
