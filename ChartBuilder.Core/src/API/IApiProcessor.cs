/*
 * Declares the operations callers use to post a request body and get back a typed result, save a
 * resource to a destination with optional progress and cancellation, and fetch raw bytes, either
 * once or with a retry count.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using Newtonsoft.Json;
using ChartBuilder.Core.Utility;
using Microsoft.AppCenter.Crashes;

namespace ChartBuilder.Core.API
{
    public interface IApiProcessor
    {
        /// <summary>
        /// The new() constraint lets an implementation create a TResponse itself; this overload
        /// takes account credentials in place of the useAuthToken flag.
        /// </summary>
        Task<TResponse> PostAsync<TResponse, TRequest> (string resource, TRequest body,
            BasicAccountAuthorization accountAuthorization)
            where TResponse : ApiResultDTO, new()
            where TRequest : class;

        /// <summary>
        /// useAuthToken defaults to true, so callers pass false to opt out of the auth token.
        /// </summary>
        Task<TResponse> PostAsync<TResponse, TRequest> (string resource, TRequest body, bool useAuthToken = true)
            where TResponse : ApiResultDTO, new()
            where TRequest : class;

        Task<TResponse> PostAsJsonAsync<TResponse, TRequest> (string resource, TRequest body, bool useAuthToken = true)
            where TResponse : ApiResultDTO, new()
            where TRequest : class;

        /// <summary>
        /// Progress is optional; leaving it null requests no progress reports.
        /// </summary>
        Task<bool> DownloadFileAsync (string resource, string destination, int progressUpdateFrequency = 33, IProgress<double> progress = null);

        Task<bool> DownloadFileAsync (string resource, string destination, CancellationToken cancellationToken,
                                      int progressUpdateFrequency = 33, IProgress<double> progress = null);

        Task<byte[]> DownloadBytesAsync (string url);

        Task<byte[]> DownloadBytesWithRetryAsync (string url, int numRetries);
    }
}
