using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.API
{
    public class PlaybackSyncAPI : IPlaybackSyncAPI
    {
        private readonly IApiProcessor _apiProcessor;

        public PlaybackSyncAPI(IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
        }

        public Task<PlaybackSyncDiscoverResultDTO> DiscoverPlaybackDevicesAsync()
        {
            return _apiProcessor.PostAsync<PlaybackSyncDiscoverResultDTO, object>(ApiResourceString.PlaybackSyncDiscover, null);
        }
    }
}
