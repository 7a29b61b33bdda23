using System;
using System.Threading;
using ChartBuilder.Core.API.DTO;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO.RehearsalMix;

namespace ChartBuilder.Core.API
{
    public interface IRehearsalMixAPI
    {
        Task<PlayerResultDTO> Player(int songID, int setlistSongID = 0, int demoSetlistSongID = 0);
        Task<PlayResultDTO> Play(int stemID, int keyID, string mixType, int setlistSongID, int demoSetlistSongID);

        /// <summary>
        /// Downloads a file from the specified URL to the specified destination path.
        /// Supports reporting progress back to the caller, and cancellation.
        /// </summary>
        /// <returns>True if the download completed successully, or false if it could not be completed successfully.</returns>
        /// <param name="url">URL of the file to download.</param>
        /// <param name="destination">Path where the downloaded file will be written.</param>
        /// <param name="progress">An optional progress interface that is invoked as the download progresses. This interface will default to 0 at the start of the download, and will be updated to a value of 1 upon successful completion of the operation. If the operation fails, it remains at the last successful value. There is no guarantee that this will complete at a value of 1, so the consumer should be aware of this possibility.</param>
        /// <param name="cancellationToken">An optional cancel token, which will cancel the current download operation if it is not already completed.</param>
        Task<bool> DownloadAsync(string url, string destination, IProgress<double> progress, CancellationToken cancellationToken);

        Task<byte[]> DownloadBytesAsync(string url);
        Task<byte[]> DownloadBytesAsyncWithRetry(string url, int numRetries);
    }
}
