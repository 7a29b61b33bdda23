using System;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO.RehearsalMix;

namespace ChartBuilder.Core.API
{
    public class RehearsalMixAPI : IRehearsalMixAPI
    {
        private readonly IApiProcessor _apiProcessor;

        public RehearsalMixAPI(IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
        }

        public Task<PlayerResultDTO> Player(int songID, int setlistSongID = 0, int demoSetlistSongID = 0)
        {
            var request = new PlayerRequestDTO(songID, setlistSongID, demoSetlistSongID);
            return _apiProcessor.PostAsync<PlayerResultDTO, PlayerRequestDTO>(ApiResourceString.RehearsalMixPlayer, request);
        }

        public Task<PlayResultDTO> Play(int stemID, int keyID, string mixType, int setlistSongID, int demoSetlistSongID)
        {
            var request = new PlayRequestDTO(stemID, keyID, mixType, setlistSongID, demoSetlistSongID);
            return _apiProcessor.PostAsync<PlayResultDTO, PlayRequestDTO>(ApiResourceString.RehearsalMixPlay, request);
        }

        public Task<bool> DownloadAsync(string url, string destination, IProgress<double> progress, CancellationToken cancellationToken)
        {
            return _apiProcessor.DownloadFileAsync(url, destination, cancellationToken, progress: progress);
        }

        public Task<byte[]> DownloadBytesAsync(string url)
        {
            return _apiProcessor.DownloadBytesAsync(url);
        }

        public Task<byte[]> DownloadBytesAsyncWithRetry(string url, int numRetries)
        {
            return _apiProcessor.DownloadBytesWithRetryAsync(url, numRetries);
        }
    }
}
