/*
 * Fetches charts, song-section placeholders, cloud and purchased chart lists, and PDF page images,
 * combining local repositories with remote APIs. Single-chart requests all pass through
 * GetChartOrSongSectionAsync. It checks the repository first and calls an API only when the cached
 * copy is missing, older than the requested version, or a refresh is forced, and it falls back to
 * the cached copy if the API fails. Every API fetch saves the parsed chart or placeholder, then
 * syncs that chart library's PDF records and arrangement records. The result is then reshaped by
 * ComposeArrangement into the requested setlist arrangement, and successful results get their key
 * checked by ValidateChartKey. GetChartFromSetlistSongAsync sits on top and decides, from the
 * setlist song's flags, whether to load a full chart, song sections, or a locally built stub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Dralalio;
using ChartBuilder.Core.API.DTO.Cloud;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Keeps no mutable state beyond the injected collaborators; connectivity checks and logging go
    /// through the static App object, and analytics go through ChartBuilderEvents.
    /// </summary>
    public class ChartService : IChartService
    {
        private readonly IDralalioAPI _dralalioApi;
        private readonly IChartBuilderAPI _chartBuilderApi;
        private readonly ICloudChartsAPI _cloudChartsApi;
        private readonly IChartRepository _chartRepository;
        private readonly IPlaceholderRepository _placeholderRepository;
        private readonly IPdfRepository _pdfChartRepository;
        private readonly IArrangementRepository _arrangementRepository;
        /// <summary>
        /// Turns API result DTOs into domain objects: ParseChart for catalog charts,
        /// ParseCloudChart for cloud charts, and ParsePdf for PDF list items.
        /// </summary>
        private readonly IDtoParsingService _parsingService;
        /// <summary>
        /// Used only by ValidateChartKey to map a chart's key text to a known Key.
        /// </summary>
        private readonly ITransposerService _transposerService;
        /// <summary>
        /// CurrentAccount supplies the site ID for demo setlist charts, the account passed to cloud
        /// chart parsing, and the subscription state that gates PDF syncing.
        /// </summary>
        private readonly IAccountProvider _accountProvider;
        private readonly IPdfProcessorService _pdfProcessorService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Read only when a custom arrangement overrides a section's type, to copy that section
        /// type's title, abbreviation and colours.
        /// </summary>
        private readonly IReferenceDataService _referenceDataService;

        /// <summary>
        /// Stores each dependency as given, with no null checks, so a missing dependency only fails
        /// when the member that uses it is first called.
        /// </summary>
        public ChartService(
            IDralalioAPI dralalioApi,
            IChartBuilderAPI chartBuilderApi,
            ICloudChartsAPI cloudChartsApi,
            IChartRepository chartRepository,
            IPlaceholderRepository placeholderRepository,
            IPdfRepository pdfChartRepository,
            IArrangementRepository arrangementRepository,
            IDtoParsingService parsingService, 
            ITransposerService transposerService,
            IAccountProvider accountProvider, 
            IPdfProcessorService pdfProcessorService, 
            IFileService fileService, 
            IReferenceDataService referenceDataService)
        {
            _dralalioApi = dralalioApi;
            _cloudChartsApi = cloudChartsApi;
            _chartBuilderApi = chartBuilderApi;
            _chartRepository = chartRepository;
            _placeholderRepository = placeholderRepository;
            _pdfChartRepository = pdfChartRepository;
            _arrangementRepository = arrangementRepository;
            _parsingService = parsingService;
            _transposerService = transposerService;
            _accountProvider = accountProvider;
            _pdfProcessorService = pdfProcessorService;
            _fileService = fileService;
            _referenceDataService = referenceDataService;
        }

        #region Dralalio Charts

        /// <summary>
        /// Passes chartID 0 and isPlaceholder true. The repository lookup therefore reads the
        /// placeholder store by songID, and for non-cloud content the online path asks the API for
        /// song section data instead of a full chart.
        /// </summary>
        public async Task<ChartResult> GetSongSectionsAsync(int songID, ChartContentType contentType = ChartContentType.DralalioChart,
            int version = 0, List<SetlistSongSection> customArrangement = null)
        {
            return await GetChartOrSongSectionAsync(songID, contentType, version, 0, 0, 0, true, false, customArrangement);
        }

        /// <summary>
        /// Thin forwarder; a chartID above zero makes the repository lookup use the chart store,
        /// while zero falls back to the placeholder store keyed by songID.
        /// </summary>
        public async Task<ChartResult> GetChartAsync(int chartID, ChartContentType contentType = ChartContentType.DralalioChart,
            int version = 0, int songID = 0, int setlistSongID = 0, int setlistSongLanguageID = 0, bool isPlaceholder = false, 
            bool isSetlistDemoChart = false, List<SetlistSongSection> customArrangement = null, bool shouldForceUpdate = false)
        {
            return await GetChartOrSongSectionAsync(songID, contentType, version, chartID, setlistSongID, setlistSongLanguageID, isPlaceholder, isSetlistDemoChart, customArrangement, shouldForceUpdate);
        }

        /// <summary>
        /// Works only while connected and never caches the list. Offline it fails with "No
        /// Connectivity"; a non-authenticated API result fails with the API's message, and the
        /// browse event is tracked only on success.
        /// </summary>
        public async Task<CloudChartListResult> GetCloudChartListAsync()
        {
            var result = new CloudChartListResult();

            App.Logger().Trace("Fetching Cloud Chart list...");

            if (App.Connectivity.IsConnected)
            {
                var apiResult = await _cloudChartsApi.GetCloudChartListAsync();
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Cloud);
                    List<CloudChartLiteDTO> cloudChartLiteDTOs = apiResult.Charts;

                    List<CloudChart> cloudCharts = new List<CloudChart>();
                    foreach (CloudChartLiteDTO chart in cloudChartLiteDTOs)
                    {
                        CloudChart cloudChart = new CloudChart
                        {
                            ID = chart.ID,
                            Version = chart.Version,
                            Title = chart.Title,
                            Artist = chart.Artist,
                            AlbumUrl = chart.ImageUrlFull,
                            DateCreation = chart.DateCreation,
                            OriginalKey = chart.OriginalKey,
                            OriginalKeyID = chart.OriginalKeyID,
                            IsPlaceholder = chart.IsPlaceholder,
                            Bpm = chart.Bpm,
                            TimeSignature = chart.TimeSignature
                        };

                        cloudCharts.Add(cloudChart);
                    }

                    // Sorted by Title with the default string comparer, so the list order does not
                    // depend on the order the API returned.
                    result.Payload = cloudCharts.OrderBy(p => p.Title).ToList();
                }
                else
                {
                    result.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Info($"... no results for cloud charts while offline");
                result.Fail("No Connectivity");
            }

            return result;
        }

        /// <summary>
        /// Reads the stored PDF list first, because that list is both the fallback payload and the
        /// baseline ProcessPdfsAsync compares against when purging. With forceUpdate false no
        /// network call is made.
        /// </summary>
        public async Task<PdfListResult> GetPdfListAsync(int libraryID, ChartContentType contentType, bool forceUpdate)
        {
            var result = new PdfListResult();
            App.Logger().Trace("Fetching PDF list from repository");
            try
            {
                IEnumerable<Pdf> offlinePdfs = await _pdfChartRepository.GetAllAsync(libraryID);

                if (forceUpdate)
                {
                    App.Logger().Trace("Fetching PDF list from API");
                    var apiResult = await _dralalioApi.GetPdfListAsync(libraryID);
                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        result.Payload = await ProcessPdfsAsync(apiResult.Pdfs, libraryID, contentType, offlinePdfs);
                    }
                }

                // Payload is still null when no refresh was requested or the API call was not
                // authenticated. An empty list returned by ProcessPdfsAsync, for example when the
                // subscription forbids PDFs, is not null, so in that case the stored list is not
                // used.
                if (result.Payload == null)
                {
                    result.Payload = offlinePdfs;
                }

                // IsDownloaded is recomputed from the file system on every call: true only if the
                // PDF's image folder exists and holds at least one file.
                foreach (Pdf pdf in result.Payload)
                {
                    string folder = _fileService.GetPdfDestination(pdf.ID);
                    pdf.IsDownloaded = Directory.Exists(folder) && Directory.GetFiles(folder).Any();
                }
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "Failed to get PDF list");
                result.Fail("Failed to get PDF list");
                result.Payload = Enumerable.Empty<Pdf>();
            }

            return result;
        }

        /// <summary>
        /// Returns the paths of the page images generated from a PDF, downloading and converting it
        /// only when no images are already stored for that PDF ID.
        /// </summary>
        public async Task<IEnumerable<string>> GetPdfChartFilesAsync(int pdfID, int progressUpdateFrequency, IProgress<double> progress)
        {
            IEnumerable<string> results = Enumerable.Empty<string>();

            var destination = _fileService.GetPdfDestination(pdfID);

            // already downloaded
            if (Directory.Exists(destination))
            {
                // A folder that exists but is empty falls through to a fresh download, so a
                // conversion that stopped part way before writing any file is retried.
                results = Directory.GetFiles(destination);
                if (results.Any())
                {
                    // A cache hit reports full progress at once, so a caller waiting on progress
                    // still sees completion without a download.
                    progress?.Report(1);
                    return results;
                }
            }

            // Makes sure the PDF root exists; the per-PDF destination folder is created only after
            // a successful download.
            if (!Directory.Exists(_fileService.PdfDirectory))
            {
                Directory.CreateDirectory(_fileService.PdfDirectory);
            }

            // The PDF is downloaded to one fixed file name in the cache directory and always
            // removed in the finally block, so only the generated images remain afterwards.
            const string filename = @"temp_pdf_download.pdf";
            string pdfFullPath = Path.Combine(_fileService.CacheDirectory, filename);

            try
            {
                // If the URL request is not authenticated nothing is downloaded, and the method
                // returns whatever results already holds, which is empty or the empty listing from
                // the existing folder.
                var apiResult = await _dralalioApi.GetPdfUrl(pdfID);
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    string remoteFile = apiResult.PdfChartUrl;
                    await _chartBuilderApi.DownloadFileAsync(remoteFile, pdfFullPath, progressUpdateFrequency, progress);
                    Directory.CreateDirectory(destination);
                    // Conversion writes the images into the destination folder, and its returned
                    // paths become the result.
                    results = _pdfProcessorService.GetGeneratedImagesFromPdf(pdfFullPath, $"{pdfID}", destination);
                }
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "PDF download failed");
            }
            finally
            {
                // The temporary PDF is deleted whether the download and conversion succeeded,
                // failed or threw.
                if (File.Exists(pdfFullPath))
                {
                    File.Delete(pdfFullPath);
                }
            }

            return results;
        }

        /// <summary>
        /// Same online-only pattern as the cloud list: a failed result while offline or
        /// unauthenticated, and on success a title-sorted list with each chart's languages copied
        /// over.
        /// </summary>
        public async Task<PurchasedChartListResult> GetPurchasedChartListAsync()
        {
            var result = new PurchasedChartListResult();

            App.Logger().Trace("Fetching Purchased Chart list...");

            if (App.Connectivity.IsConnected)
            {
                var apiResult = await _chartBuilderApi.GetPurchasedChartListAsync();
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Library);
                    List<PurchasedChartInfoDTO> purchasedChartInfoDTOs = apiResult.Charts;

                    List<PurchasedChart> purchasedCharts = new List<PurchasedChart>();
                    foreach (PurchasedChartInfoDTO chart in purchasedChartInfoDTOs)
                    {
                        PurchasedChart purchasedChart = new PurchasedChart
                        {
                            SongID = chart.SongID,
                            Title = chart.Title,
                            Artist = chart.Artist,
                            AlbumUrl = chart.AlbumUrl,
                            DatePurchased = chart.DatePurchased,
                            PlayOfTheWeekExpiration = chart.PlayOfTheWeekExpiration,
                            Version = chart.Version,
                            OriginalKey = chart.OriginalKey,
                            OriginalKeyID = chart.OriginalKeyID,
                            ShowPlaceholder = chart.ShowPlaceholder
                        };

                        // Each language DTO is appended to purchasedChart.Languages, which relies
                        // on PurchasedChart already holding a non-null collection there.
                        foreach (SongLanguageDTO songLangaugeDTO in chart.Languages)
                        {
                            SongLanguage songLanguage = new SongLanguage
                            {
                                ChartLanguageID = songLangaugeDTO.ChartLanguageID,
                                ID = songLangaugeDTO.ID,
                                Name = songLangaugeDTO.Name,
                                Version = songLangaugeDTO.Version
                            };

                            purchasedChart.Languages.Add(songLanguage);
                        }

                        purchasedCharts.Add(purchasedChart);
                    }
                    result.Payload = purchasedCharts.OrderBy(p => p.Title).ToList();
                }
                else
                {
                    result.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Info($"... no results for purchased charts while offline");
                result.Fail("No Connectivity");
            }

            return result;
        }

        /// <summary>
        /// Pass-through to the API with no connectivity check; any exception from the call reaches
        /// the caller.
        /// </summary>
        public async Task RequestChartAsync(int songID)
        {
            await _chartBuilderApi.RequestChartAsync(songID);
        }

        /// <summary>
        /// Pass-through to the API with no connectivity check, as above.
        /// </summary>
        public async Task RequestNewSongChartAsync(string title, string artist, string album)
        {
            await _chartBuilderApi.RequestNewSongChartAsync(title, artist, album);
        }

        /// <summary>
        /// Picks one of three paths from the setlist song's flags and never returns null from the
        /// fallback branches. A stub placeholder marked DownloadFailed replaces the result whenever
        /// the fetch cannot produce anything.
        /// </summary>
        public async Task<Chart> GetChartFromSetlistSongAsync(SetlistSong setlistSong, bool isDemoSetlist, bool isSubscribed, bool shouldForceUpdateLocal)
        {
            Chart chart = null;
            // Cloud charts, and available songs not forced into placeholder mode, load the full
            // chart by ChartID through the cached GetChartAsync path.
            if (setlistSong.ContentType == ChartContentType.CloudChart || (setlistSong.Available && !setlistSong.ShowPlaceholder))
            {
                ChartResult chartResult = await GetChartAsync(setlistSong.ChartID,
                    setlistSong.ContentType,
                    setlistSong.Version,
                    setlistSong.ContentID,
                    setlistSong.ID,
                    setlistSong.SelectedLanguageID,
                    setlistSong.ShowPlaceholder,
                    isDemoSetlist,
                    setlistSong.Sections,
                    shouldForceUpdateLocal);

                chart = chartResult.Payload;

                // A chart that comes back as a placeholder takes its artwork, artist and time data
                // from the setlist song.
                if (chart?.IsPlaceholder == true)
                {
                    chart.PlaceholderAlbumUrl = setlistSong.ImageUrlFull;
                    chart.PlaceholderArtist = setlistSong.Artist;
                    chart.PlaceholderTimeID = setlistSong.TimeID;
                    chart.PlaceholderTimeSignature = setlistSong.TimeSignature;
                }

                // NotFoundOffline is also set when an online fetch failed and nothing was cached,
                // so in both cases the song is shown as a stub marked DownloadFailed.
                if (chartResult.NotFoundOffline)
                {
                    chart = CreatePlaceholderFromSetlistSong(setlistSong);
                    chart.DownloadFailed = true;
                }
            }
            else if (setlistSong.ShowPlaceholder && (isSubscribed == false || setlistSong.ContentType != ChartContentType.DralalioChart))
            {
                chart = CreatePlaceholderFromSetlistSong(setlistSong);
                chart.Unlockable = setlistSong.Available;
            }
            else
            {
                ChartResult chartResult = await GetSongSectionsAsync(setlistSong.ContentID, setlistSong.ContentType, setlistSong.Version, setlistSong.Sections);
                if (chartResult.IsSuccess)
                {
                    chart = chartResult.Payload;
                    chart.IsPlaceholder = true;
                    chart.PlaceholderAlbumUrl = setlistSong.ImageUrlFull;
                    // ChartLanguageID receives the setlist song's ChartID here.
                    chart.ChartLanguageID = setlistSong.ChartID;
                    chart.PlaceholderArtist = setlistSong.Artist;
                    chart.PlaceholderTimeID = setlistSong.TimeID;
                    chart.PlaceholderTimeSignature = setlistSong.TimeSignature;
                    chart.Unlockable = setlistSong.Available;
                }
                else
                {
                    chart = CreatePlaceholderFromSetlistSong(setlistSong);
                    chart.DownloadFailed = true;
                }
            }

            return chart;
        }

        /// <summary>
        /// Needs a current account, because its SiteID is sent with the request. A successful chart
        /// is saved to the chart store; PDFs and arrangements are synced only when the parsed chart
        /// has a LibraryID above zero.
        /// </summary>
        private async Task<ChartResult> GetSetlistDemoChartFromApiAsync(int songID, int setlistSongID, int setlistSongLanguageID)
        {
            var result = new ChartResult();

            App.Logger().Trace($"Getting Setlist Demo Chart songID[{songID}] from API");

            ChartResultDTO apiResult = await _dralalioApi.GetDemoSetlistChartAsync(songID, setlistSongID, _accountProvider.CurrentAccount.SiteID, setlistSongLanguageID);
            if (apiResult.Type == ApiResultType.Authenticated)
            {
                result.Payload = _parsingService.ParseChart(apiResult);

                await _chartRepository.SaveAsync(result.Payload, ContextType.Account);

                if (result.Payload.LibraryID > 0)
                {
                    await ProcessPdfsAsync(apiResult.Pdfs, result.Payload.LibraryID, result.Payload.ChartType);
                    await ProcessArrangements(apiResult.Arrangements, result.Payload.LibraryID);
                }
            }
            else
            {
                result.Fail(apiResult.Message);
            }

            return result;
        }

        /// <summary>
        /// Chooses the endpoint from the content type and the placeholder flag. Catalog charts and
        /// song-section placeholders are parsed as ChartResultDTO, and everything else is fetched
        /// and parsed as a cloud chart.
        /// </summary>
        public async Task<ChartResult> GetChartFromApiAsync(ChartContentType contentType, bool isPlaceholder, int chartID = 0, int songID = 0)
        {
            var result = new ChartResult();

            App.Logger().Trace($"Getting Chart from API: chart {chartID} | song {songID} | contentType {contentType} ");

            ApiResultDTO apiResult;
            
            if (contentType == ChartContentType.DralalioChart && isPlaceholder == false)
            {
                apiResult = await _dralalioApi.GetChartAsync(chartID);
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    // delete placeholder if it exists
                    if (apiResult is ChartResultDTO chartResult)
                    {
                        // Once the full catalog chart arrives, any stored placeholder for the song
                        // ID that the API returned is removed, so a later repository lookup by
                        // song does not find the stale stub.
                        if (await _placeholderRepository.ExistsAsync(chartResult.SongID, ContextType.Account))
                        {
                            App.Logger().Trace($"Deleting previous placeholder for songID {songID}");
                            await _placeholderRepository.DeleteAsync(chartResult.SongID, ContextType.Account);
                        }
                    }
                }
            }
            else if (contentType == ChartContentType.DralalioChart && isPlaceholder)
            {
                apiResult = await _dralalioApi.GetSongSectionDataAsync(songID);
            }
            else
            {
                apiResult = await _cloudChartsApi.GetCloudChartAsync(chartID);
            }

            // The "as" casts below assume the API returned the DTO type that matches the content
            // type; a mismatch leaves voResult null and the parse call receives null.
            if (apiResult.Type == ApiResultType.Authenticated)
            {
                Chart chart;
                IEnumerable<PdfListItemDTO> pdfDtos;

                IEnumerable<API.DTO.Arrangements.ArrangementListItemDTO> arrangementsDtos;
                if (contentType == ChartContentType.DralalioChart)
                {
                    ChartResultDTO voResult = apiResult as ChartResultDTO;
                    chart = _parsingService.ParseChart(voResult);
                    pdfDtos = voResult.Pdfs;
                    arrangementsDtos = voResult.Arrangements;
                }
                else
                {
                    CloudChartResultDTO voResult = apiResult as CloudChartResultDTO;
                    chart = _parsingService.ParseCloudChart(voResult, _accountProvider.CurrentAccount);
                    pdfDtos = voResult.Pdfs;
                    arrangementsDtos = voResult.Arrangements;
                }

                result.Payload = chart;
                
                // Only results fetched with a real chart ID go to the chart store. Song-section
                // fetches pass chartID 0, so they are stored as placeholders, which
                // GetChartFromRepositoryAsync later reads by song ID.
                if (chartID > 0)
                {
                    await _chartRepository.SaveAsync(chart, ContextType.Account);
                }
                else
                {
                    Placeholder placeholder = Placeholder.FromChart(chart);
                    await _placeholderRepository.SaveAsync(placeholder, ContextType.Account);
                }

                // PDFs and arrangements are synced for the chart's LibraryID on every successful
                // fetch, without the LibraryID > 0 check used for demo charts.
                await ProcessPdfsAsync(pdfDtos, chart.LibraryID, contentType);

                await ProcessArrangements(arrangementsDtos, chart.LibraryID);
            }
            else
            {
                if (result.Payload != null)
                {
                    result.Payload.DownloadFailed = true;
                }

                result.Fail(apiResult.Message);
            }

            return result;
        }

        /// <summary>
        /// Leaves a blank or whitespace key alone. Otherwise it compares the key with the
        /// transposer's valid key, ignoring case, and overwrites both key ID and name only when
        /// they differ. Example: a key "c" with a valid key named "C" upper-cases to "C" on both
        /// sides, so nothing changes and "c" is kept.
        /// </summary>
        private void ValidateChartKey(Chart chart)
        {
            if (string.IsNullOrWhiteSpace(chart.OriginalKey))
            {
                // sometimes a null key chart is pushed - just return with the blank
                return;
            }

            string originalKey = chart.OriginalKey;

            Key validKey = _transposerService.GetValidKey(originalKey);
            if (originalKey.ToUpperInvariant() != validKey.Name.ToUpperInvariant())
            {
                App.Logger().Error($"Chart[{chart.ChartLanguageID}] doesn't contain a valid key[{chart.OriginalKey}] - reverting to Natural");
                chart.OriginalKeyID = validKey.ID;
                chart.OriginalKey = validKey.Name;
            }
        }

        /// <summary>
        /// A positive ID selects the chart store, and an expired chart found there is deleted and
        /// reported as missing. Zero or a negative ID selects the placeholder store by songID.
        /// Either way the method returns null when nothing usable is stored.
        /// </summary>
        public async Task<Chart> GetChartFromRepositoryAsync(int chartLanguageID, int songID)
        {
            App.Logger().Trace($"Getting offline Chart (clID {chartLanguageID} | songID {songID})");

            Chart chart;
            if (chartLanguageID > 0)
            {
                chart = await _chartRepository.GetAsync(chartLanguageID, ContextType.Account);
                if (chart != null)
                {
                    if (chart.HasExpired)
                    {
                        App.Logger().Trace($"Deleting chart (clID {chartLanguageID}) because it expired on {chart.ExpirationDate}");
                        await _chartRepository.DeleteAsync(chartLanguageID, ContextType.Account);
                        chart = null;
                    }
                }
            }
            else
            {
                Placeholder placeholder = await _placeholderRepository.GetAsync(songID, ContextType.Account);
                chart = placeholder?.ToChart();
            }

            return chart;
        }

        private async Task<ChartResult> GetChartOrSongSectionAsync(int songID = 0,
            ChartContentType contentType = ChartContentType.DralalioChart,
            int version = 0,
            int chartID = 0,
            int setlistSongID = 0,
            int setlistSongLanguageID = 0, 
            bool isPlaceholder = false, 
            bool isSetlistDemoChart = false, 
            List<SetlistSongSection> customArrangement = null,
            bool shouldForceUpdate = false)
        {
            // Every branch below either fills Payload or calls Fail, and the shared steps after
            // the branches depend on that.
            var result = new ChartResult();

            /*
                Note: Song renders must first check the repository, including when online.
                This is to avoid a situation where a song being rendered by the front-end (eg: Setlist) is also being pushed to
                an individual role, and therefore results in two network requests when only one is needed since the
                chart can't possibly have changed in between network calls.
            */

            Chart cachedChart = await GetChartFromRepositoryAsync(chartID, songID);

            // A missing cached chart yields a null Version, and null >= version is false, so only
            // a stored chart can hit. Example: the default version 0 accepts any stored chart,
            // while a stored version 3 against a requested version 5 goes to the network (or to
            // the offline branch).
            if (cachedChart?.Version >= version && !shouldForceUpdate)
            {
                App.Logger().Trace($"Got Chart [{chartID}] from Repository Cache - version match");
                result.Payload = cachedChart;
            }
            // we know we are online, but we didn't find it in the repo
            else if (App.Connectivity.IsConnected)
            {
                // Non-cloud placeholders are fetched as song sections by songID; a cloud request
                // flagged as placeholder goes to the other branches.
                if (contentType != ChartContentType.CloudChart && isPlaceholder)
                {
                    result = await GetChartFromApiAsync(contentType, true, 0, songID);
                }
                else if (isSetlistDemoChart)
                {
                    result = await GetSetlistDemoChartFromApiAsync(songID, setlistSongID, setlistSongLanguageID);
                }
                else
                {
                    result = await GetChartFromApiAsync(contentType, false, chartID);
                }

                // On API failure a stored copy that was too old or bypassed by the force flag is
                // still returned as the payload, but the result stays failed, so the key check
                // below is skipped.
                if (!result.IsSuccess && cachedChart != null)
                {
                    result.Payload = cachedChart;
                }
            }
            // we know we are offline now, but we didn't find it in the repo
            else
            {
                if (cachedChart == null)
                {
                    App.Logger().Trace($"chart[{chartID}] not found offline - return null (caller should check and call Chart.FromSongInformation)");
                    result.NotFoundOffline = true;
                    result.Fail("Chart not found offline");
                }

                result.Payload = cachedChart;
            }

            // Also covers online API failures with nothing stored, so callers such as
            // GetChartFromSetlistSongAsync substitute a stub in both the offline and the
            // failed-online case.
            if (!result.IsSuccess && cachedChart == null)
            {
                result.NotFoundOffline = true;
            }

            // Runs for every outcome, including stale fallbacks; a null payload passes through as
            // null.
            result.Payload = ComposeArrangement(result.Payload, customArrangement, setlistSongID);

            // Key validation is only for successful results, and the payload is dereferenced
            // inside it.
            if (result.IsSuccess && result.NotFoundOffline == false)
            {
                ValidateChartKey(result.Payload);
            }

            return result;
        }

        /// <summary>
        /// Records the full section list as DefaultArrangementSections and the renderable subset as
        /// OriginalSections, then builds the arrangement on chart.Clone() and returns that clone in
        /// place of the input chart.
        /// </summary>
        private Chart ComposeArrangement(Chart chart, List<SetlistSongSection> customArrangement, int setlistSongID)
        {
            if (chart == null)
            {
                return null;
            }

            chart.DefaultArrangementSections = chart.Sections;

            chart.OriginalSections = chart.Sections.Where(ShouldRenderSection).ToList();
            var composedArrangementChart = chart.Clone();

            // default arrangement requested
            if (customArrangement == null)
            {
                composedArrangementChart.Sections = composedArrangementChart.OriginalSections;
                return composedArrangementChart;
            }

            // empty setlist arrangement - populate it from the default
            if (customArrangement.Count == 0)
            {
                // An empty setlist arrangement is filled from the default order, and the caller's
                // list is modified in place so the generated entries can be saved with the setlist
                // song.
                composedArrangementChart.Sections.Clear();
                // Entries get temporary negative IDs counting down from -1. Example: three default
                // sections whose second has SectionID 7 give composed sections -1 and -3, and
                // arrangement entries -1, -2, -3 with Order 1, 2, 3.
                var count = -1;
                
                for (int i = 0; i < chart.DefaultArrangementSections.Count; i++)
                {
                    // Every default section gets an arrangement entry, even one that is not
                    // rendered; only rendered sections are added to the composed chart.
                    Section section = chart.DefaultArrangementSections[i];
                    if (ShouldRenderSection(section))
                    {
                        Section customSection = section.Clone();
                        customSection.SetlistSongSectionID = count;
                        composedArrangementChart.Sections.Add(customSection);
                    }

                    // also add SetlistSongSections to the SetlistSong entity so it can be persisted if the user edits it
                    customArrangement.Add(new SetlistSongSection
                    {
                        Order = i + 1,
                        SectionID = section.SectionID, 
                        SongSectionID = section.ID,
                        SetlistSongSectionID = count--,
                        SetlistSongID = setlistSongID
                    });
                }
            }
            // custom arrangement requested
            else
            {
                // Section reference data is loaded at most once per call, and only if some
                // arranged entry overrides the section type.
                List<SectionInfo> sectionInfoList = null;

                SectionInfo GetSectionInfo(int sectionID)
                {
                    if (sectionInfoList == null)
                    {
                        sectionInfoList = _referenceDataService.GetSections().Payload;
                    }

                    return sectionInfoList
                        .FirstOrDefault(s => s.SectionID == sectionID);
                }

                // Sorting by Order creates a new list, so the caller's list keeps its own order.
                customArrangement = customArrangement.OrderBy(s => s.Order).ToList();
                composedArrangementChart.Sections.Clear();
                foreach (SetlistSongSection arrangedSection in customArrangement)
                {
                    // lookup the Section by the SongSection ID, not the Section ID, as one section can be in a song multiple times and user wants to use 1!
                    var chartSection = chart.OriginalSections.FirstOrDefault(s => s.ID == arrangedSection.SongSectionID);
                    // Entries whose SongSectionID is not among the rendered OriginalSections,
                    // including sections filtered out by ShouldRenderSection, are dropped with
                    // only a trace log.
                    if (chartSection != null)
                    {
                        var clonedSetlistSection = chartSection.Clone();
                        clonedSetlistSection.SetlistSongSectionID = arrangedSection.SetlistSongSectionID;

                        // Does the setlist use a different Section? Ex: sound check > bridge
                        if (arrangedSection.SectionID > 0)
                        {
                            SectionInfo sectionInfo = GetSectionInfo(arrangedSection.SectionID);

                            // If the reference data has no match, the section keeps its own name
                            // and colours and the override is ignored apart from the warning.
                            if (sectionInfo == null)
                            {
                                App.Logger().Warn($"Info not found for custom section: {arrangedSection.SectionID}");
                            }
                            else
                            {
                                clonedSetlistSection.SectionID = arrangedSection.SectionID;
                                clonedSetlistSection.Name = sectionInfo.Title;
                                clonedSetlistSection.Abbreviation = sectionInfo.Abbreviation;
                                clonedSetlistSection.ColorBg = sectionInfo.ColorBg;
                                clonedSetlistSection.ColorBorder = sectionInfo.ColorBorder;
                                clonedSetlistSection.ColorText = sectionInfo.ColorText;
                                clonedSetlistSection.ColorCircleDark = sectionInfo.ColorCircleDark;
                                clonedSetlistSection.ColorCircleLight = sectionInfo.ColorCircleLight;
                            }
                        }

                        // The same song section may be listed more than once, and each listing
                        // becomes its own clone carrying its own SetlistSongSectionID.
                        composedArrangementChart.Sections.Add(clonedSetlistSection);
                    }
                    else
                    {
                        App.Logger().Trace($"Could not find chart section for custom arrangement. Chart[{chart.ID}] arrangement Section[{arrangedSection.SongSectionID}]");
                    }
                }
            }

            return composedArrangementChart;
        }

        /// <summary>
        /// Builds a stub chart purely from the setlist song's fields, with no network or repository
        /// access. The Status != Released comparison, the literal false and the null are passed
        /// straight to StubPlaceholderChart.
        /// </summary>
        private Chart CreatePlaceholderFromSetlistSong(SetlistSong song)
        {
            return Chart.StubPlaceholderChart(song.ChartID,
                song.Version,
                song.Title,
                song.Available,
                song.Status != SongStatus.Released,
                song.OriginalKeyID,
                song.OriginalKey,
                song.SelectedLanguageID,
                song.Artist,
                song.ImageUrlFull,
                song.ImageUrlThumb,
                song.Bpm,
                song.TimeID,
                song.TimeSignature,
                song.ContentID,
                false,
                song.ContentType,
                null);
        }


        #endregion

        #region PDFs

        /// <summary>
        /// Returns an empty list without touching storage when there is no account or its
        /// subscription cannot view PDFs of this content type; other content types are not gated.
        /// Otherwise it removes stored PDFs missing from the DTO list and saves each DTO.
        /// </summary>
        private async Task<IEnumerable<Pdf>> ProcessPdfsAsync(IEnumerable<PdfListItemDTO> dtos, int libraryID, ChartContentType contentType, IEnumerable<Pdf> offlinePdfs = null)
        {
            var results = new List<Pdf>();

            ChartBuilderAppSubscriptionState? userState = _accountProvider.CurrentAccount?.SubscriptionState;
            if (userState == null || 
                (contentType == ChartContentType.DralalioChart && !userState.Value.CanViewCatalogPdfs) ||
                (contentType == ChartContentType.CloudChart && !userState.Value.CanViewCloudPdfs))
            {
                return results;
            }

            try
            {
                // A null DTO list counts as empty, so the purge below then deletes every stored
                // PDF for the library.
                if (dtos == null)
                {
                    dtos = Enumerable.Empty<PdfListItemDTO>();
                }

                if (offlinePdfs == null)
                {
                    offlinePdfs = await _pdfChartRepository.GetAllAsync(libraryID);
                }

                // delete pdfs that no longer exist
                if (offlinePdfs != null)
                {
                    IEnumerable<int> currentPdfs = dtos.Select(p => p.ID);
                    IEnumerable<int> storedPdfs = offlinePdfs.Select(p => p.ID);
                    // Example: stored IDs {1, 2, 3} and API IDs {2, 4} delete 1 and 3, and the
                    // loop then saves 2 and 4.
                    IEnumerable<int> purge = storedPdfs.Except(currentPdfs);
                    foreach (int id in purge)
                    {
                        await _pdfChartRepository.DeleteAsync(id, ContextType.Account);
                    }
                }

                foreach (PdfListItemDTO dto in dtos)
                {
                    Pdf pdf = _parsingService.ParsePdf(dto, libraryID, contentType);

                    await _pdfChartRepository.SaveAsync(pdf, ContextType.Account);
                    results.Add(pdf);
                }
            }
            catch (Exception e)
            {
                App.Logger().Error(e, $"Failed to process PDFs");
            }

            return results;
        }

        #endregion

        #region Arrangements

        /// <summary>
        /// Inserts arrangements not yet stored and replaces stored ones only when the API version
        /// is newer; it never deletes. Example: stored version 2 with an API version 3 is
        /// overwritten, while an API version 2 is skipped.
        /// </summary>
        private async Task ProcessArrangements(IEnumerable<API.DTO.Arrangements.ArrangementListItemDTO> dtos, int libraryID)
        {
            if (dtos == null)
            {
                dtos = Enumerable.Empty<API.DTO.Arrangements.ArrangementListItemDTO>();
            }

            foreach (var dto in dtos)
            {
                Domain.Arrangements.Arrangement existingArrangement =
                    await _arrangementRepository.GetAsync(dto.ID, ContextType.Account);

                // save the new arrangement if there is none yet or the existing one has a lower version
                if (existingArrangement == null || existingArrangement.Version < dto.Version)
                {
                    Domain.Arrangements.Arrangement arrangement = new Domain.Arrangements.Arrangement
                    {
                        ID = dto.ID,
                        Title = dto.Title,
                        Version = dto.Version,
                        LibraryID = libraryID,
                        IsDownloaded = false
                    };

                    await _arrangementRepository.SaveAsync(arrangement, ContextType.Account);
                }
            }
        }

        #endregion


        /// <summary>
        /// Decides which sections appear in OriginalSections and in composed arrangements.
        /// SectionID 7 is never rendered, SectionID 8 only when it has notes or at least one line
        /// (null Lines counts as none), and every other section is rendered.
        /// </summary>
        private bool ShouldRenderSection(Section section)
        {
            switch (section.SectionID)
            {
                case 7:
                    return false;
                case 8:
                    if (string.IsNullOrEmpty(section.MDNotes) && 
                        section.Lines?.Any() != true)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

    }
}
