/*
 * DownloadFileAsync returns a tuple of a success flag and an int exceptionBytes, reports progress
 * as a double and accepts a cancellation token; CleanUpJSRMixFiles is a separate synchronous call.
 */
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Interfaces
{
    public interface IRehearsalMixFileService
    {
        Task<(bool success, int exceptionBytes)> DownloadFileAsync (string url, string path, IProgress<double> progress, System.Threading.CancellationToken cancellationToken);
        void CleanUpJSRMixFiles ();
    }
}
