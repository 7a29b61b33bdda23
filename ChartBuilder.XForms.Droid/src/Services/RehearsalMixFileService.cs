/*
 * Downloads a rehearsal mix file, decodes it to raw audio bytes and writes those over the
 * downloaded file, reporting one combined progress value. DownloadFileAsync awaits the API
 * download, then DecodeFileAsync, which turns the decoder's callback into a task.
 * CleanUpJSRMixFiles separately clears WebView cache and storage once after an update from an
 * older build.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Webkit;
using ChartBuilder.Core;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.XForms.Droid.Audio;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Services
{
    public class RehearsalMixFileService : IRehearsalMixFileService
    {
        IRehearsalMixAPI _rehearsalMixApi { get; }

        public RehearsalMixFileService(IRehearsalMixAPI rehearsalMixApi)
        {
            _rehearsalMixApi = rehearsalMixApi;
        }
        
        public async Task<(bool, int)> DownloadFileAsync(string url, string path, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var sampleRate = 0;
            // Download progress fills the first half of the range and decoding fills the second
            // half; a decode report of 0.4 becomes 0.5 + 0.2 = 0.7.
            var downloadProgress = new Progress<double>(p => progress.Report(p / 2));
            var decodingProgress = new Progress<double>(p => progress.Report(0.5 + (p / 2)));
            var success = await _rehearsalMixApi.DownloadAsync(url, path, downloadProgress, cancellationToken);
            if (success)
            {
                
                var (decodedSampleRate, decodedBytes) = await DecodeFileAsync(path, decodingProgress);
                // Empty bytes or a sample rate of zero count as failure, so the returned sample
                // rate stays 0 and the file is removed.
                if (decodedBytes != null && decodedBytes.Length > 0 && decodedSampleRate > 0)
                {
                    sampleRate = decodedSampleRate;
                    
                    System.IO.File.WriteAllBytes(path, decodedBytes);
                }
                else
                {
                    success = false;
                    System.IO.File.Delete(path); // Don't keep failed download.
                }
            }
            return (success, sampleRate);
        }

        private Task<(int, byte[])> DecodeFileAsync(string file, IProgress<double> progress)
        {
            var tcs = new TaskCompletionSource<(int, byte[])>();

            var decoder = new AudioDecoder(file);
            decoder.Decode(progress, bytes => {
                // Drops the first EncoderDelay bytes; with 1000 decoded bytes and a delay of 100,
                // bytes 100 to 999 are kept.
                var trimmedBytes = new byte[bytes.Length - decoder.EncoderDelay];
                Array.Copy(bytes, decoder.EncoderDelay, trimmedBytes, 0, trimmedBytes.Length);
                tcs.TrySetResult((decoder.SampleRate, trimmedBytes));
            });

            return tcs.Task;
        }

        public void CleanUpJSRMixFiles()
        {
            // This checks to see if the app has been updated and attempts to clean
            // up lingering WebView data.  The side effect of this is that the next
            // chart opened may be a bit slower to initialize due to the wider cache clear.

            int.TryParse(VersionTracking.PreviousBuild, out var previousVersion);
            // If the previous build is missing or not numeric, TryParse leaves 0, which passes the
            // version check.
            if (previousVersion < 24000 && VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                App.Logger().Trace("Cleaning up JS RMix files");
                var context = Application.Context;
                // A WebView is built here only to call ClearCache, which with true also removes
                // cached disk files.
                var webView = new Android.Webkit.WebView(context);
                webView.ClearCache(true);
                WebStorage.Instance.DeleteAllData();

                App.Logger().Trace("Done cleaning up JS RMix files");
            }
        }
    }
}
