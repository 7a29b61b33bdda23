/*
 * Fetches rehearsal-mix song details and stem audio from the remote API and keeps local copies
 * that are used when the device is offline or the call fails. Song details go from the API through
 * the Parse overloads into the song-details repository. Stem files are downloaded into the
 * rehearsal-mix folder under the cache directory and recorded in the stem-file repository with an
 * expiry from GetExpirationDate. GetLocalStemFilePathAsync reads only that record, so a stem works
 * offline only after GetStemFilePathAsync has stored it. Raw byte downloads are mirrored in the
 * cache directory under the last segment of their URL.
 */
using Newtonsoft.Json;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO.RehearsalMix;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace ChartBuilder.Core.Services
{
    public class RehearsalMixService : IRehearsalMixService
    {
        private readonly IRehearsalMixAPI _rehearsalMixApi;
        private readonly IFileService _fileService;
        private readonly IRehearsalMixSongDetailsRepository _songDetailsRepository;
        /// <summary>
        /// Records of downloaded stem files; the lookup, download and delete methods all read or
        /// write it, so a file path stored here must match a file on disk.
        /// </summary>
        private readonly IRehearsalMixStemFileInfoRepository _stemFileInfoRepository;
        private readonly IRehearsalMixFileService _rehearsalMixFileService;

        public RehearsalMixService(IRehearsalMixAPI rehearsalMixApi, IFileService fileService, IRehearsalMixSongDetailsRepository songDetailsRepository, IRehearsalMixStemFileInfoRepository stemFileInfoRepository, IRehearsalMixFileService rehearsalMixFileService)
        {
            _rehearsalMixApi = rehearsalMixApi;
            _fileService = fileService;
            _songDetailsRepository = songDetailsRepository;
            _stemFileInfoRepository = stemFileInfoRepository;
            _rehearsalMixFileService = rehearsalMixFileService;
        }

        /// <summary>
        /// A fresh authenticated API result is always saved and preferred; the stored record is
        /// used only when the device is offline or the API answers with any other result type.
        /// </summary>
        public async Task<RehearsalMixSongDetailsResult> GetSongDetailsAsync(int songID, int setlistSongID = 0, int demoSetlistSongID = 0)
        {
            var result = new RehearsalMixSongDetailsResult();
            var apiErrorMessage = string.Empty;
            // Offline skips the API entirely, so the failure message becomes the internet-required
            // text in case no stored record exists either.
            if (App.Connectivity.IsConnected)
            {
                PlayerResultDTO apiResult = await _rehearsalMixApi.Player(songID, setlistSongID, demoSetlistSongID);
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    // The IDs passed in, not values from the response, key the saved record, so
                    // the later GetAsync fallback with the same arguments finds it.
                    var details = Parse(apiResult, songID, setlistSongID, demoSetlistSongID);
                    await _songDetailsRepository.SaveAsync(details, ContextType.Account);
                    result.Payload = details;
                }
                else
                {
                    apiErrorMessage = apiResult.Message;
                }
            }
            else
            {
                apiErrorMessage = AppResources.InternetRequiredMessageText;
            }

            // Payload is still null after a non-authenticated or offline attempt; Fail runs only
            // when the repository has nothing either, carrying the API message or the offline
            // text.
            if (result.Payload == null)
            {
                var dbResult = await _songDetailsRepository.GetAsync(songID, setlistSongID, demoSetlistSongID, ContextType.Account);
                if (dbResult == null)
                {
                    result.Fail(apiErrorMessage);
                }
                else
                {
                    result.Payload = dbResult;
                }
            }
            return result;
        }

        public async Task<IEnumerable<(int stemID, string mixType)>> GetOfflineStemIDsForSongAsync(int localKeyID, int songID, bool isCustomArrangement, bool isPreview)
        {
            // The ToList below runs the projection once, so callers can enumerate the result
            // repeatedly without re-reading.
            var result = await _stemFileInfoRepository.GetAllAsync(songID, localKeyID, isCustomArrangement, isPreview, ContextType.Account);
            return result.Select(x => (x.StemID, x.MixType)).ToList();
        }

        /// <summary>
        /// Returns an empty path and a sample rate of 0 unless a stored record exists, has not
        /// expired and its file is still on disk; no network call is made.
        /// </summary>
        public async Task<(string path, int sampleRate)> GetLocalStemFilePathAsync(int stemID, int rehearsalMixKeyID, string mixType, bool isCustomArrangement, bool isPreview = false)
        {
            var pathResult = string.Empty;
            var sampleRate = 0;
            var dbResult = await _stemFileInfoRepository.GetAsync(stemID, rehearsalMixKeyID, mixType, isCustomArrangement, isPreview, ContextType.Account);
            if (dbResult != null && !dbResult.HasExpired && _fileService.Exists(dbResult.Path))
            {
                pathResult = dbResult.Path;
                sampleRate = dbResult.SampleRate;
                // Each successful lookup refreshes the access time and saves the record again, so
                // a read also writes to the repository.
                dbResult.LastAccessTimeUtc = DateTime.UtcNow;
                await _stemFileInfoRepository.SaveAsync(dbResult, ContextType.Account);
                App.Logger().Trace("Using existing RMix stem file path: " + pathResult);
            }
            return (pathResult, sampleRate);
        }

        /// <summary>
        /// Always calls the Play API, with no connectivity check; any result other than
        /// Authenticated, or a blank MixUrl, yields an empty path and 0.
        /// </summary>
        public async Task<(string path, int sampleRate)> GetStemFilePathAsync(int stemID, int localKeyID, int rehearsalMixKeyID, string mixType, int songID, int setlistSongID, int demoSetlistSongID, bool isCustomArrangement, CancellationToken cancellationToken, bool isPreview, IProgress<double> progress)
        {
            var pathResult = string.Empty;
            var sampleRate = 0;
            // Stem files share one subfolder of the cache directory, created on first use so the
            // download can write into it.
            var filePathDirectory = Path.Combine(_fileService.CacheDirectory, _fileService.RehearsalMixFilesDirectory);
            if (!Directory.Exists(filePathDirectory))
            {
                Directory.CreateDirectory(filePathDirectory);
            }

            PlayResultDTO apiResult = await _rehearsalMixApi.Play(stemID, rehearsalMixKeyID, mixType, setlistSongID, demoSetlistSongID);
            if (apiResult.Type == ApiResultType.Authenticated)
            {
                if (!string.IsNullOrWhiteSpace(apiResult.MixUrl))
                {
                    // A MixUrl containing the exact text "Arrangements" marks the stem as having
                    // no guide; the check is case-sensitive.
                    var hasGuide = !apiResult.MixUrl.Contains("Arrangements");
                    // For stem 12, key 3, mix type "Full", an Arrangements URL and a preview, the
                    // name is "12-3-Full-Arrangements-Preview"; a guide mix that is not a preview
                    // gives "12-3-Full".
                    var fileName = $"{stemID}-{rehearsalMixKeyID}-{mixType}{(hasGuide ? "" : "-Arrangements")}{(isPreview ? "-Preview" : "")}";
                    var path = Path.Combine(filePathDirectory, fileName);
                    bool success;
                    // An existing file is reused without downloading only when its stored record
                    // supplies the sample rate; otherwise it is downloaded again.
                    var existingInfo = _fileService.Exists(path) ? await _stemFileInfoRepository.GetAsync(stemID, rehearsalMixKeyID, mixType, isCustomArrangement, isPreview, ContextType.Account) : null;
                    if (existingInfo != null && existingInfo.Path == path && existingInfo.SampleRate > 0)
                    {
                        success = true;
                        sampleRate = existingInfo.SampleRate;
                    }
                    else
                    {
                        App.Logger().Trace("Downloading RMix file: " + fileName);
                        (success, sampleRate) = await _rehearsalMixFileService.DownloadFileAsync(apiResult.MixUrl, path, progress, cancellationToken);
                    }
                    // Only a successful download or reuse writes a record, which replaces the
                    // expiry, access time and sample rate for this stem.
                    if (success)
                    {
                        pathResult = path;
                        App.Logger().Trace("Using RMix stem file path: " + pathResult);
                        var fileInfo = new StemFileInfo
                        {
                            SongID = songID,
                            StemID = stemID,
                            LocalKeyID = localKeyID,
                            RehearsalMixKeyID = rehearsalMixKeyID,
                            MixType = mixType,
                            HasGuide = hasGuide,
                            IsPreview = isPreview,
                            Path = pathResult,
                            LastAccessTimeUtc = DateTime.UtcNow,
                            ExpirationDate = GetExpirationDate(),
                            SampleRate = sampleRate
                        };
                        await _stemFileInfoRepository.SaveAsync(fileInfo, ContextType.Account);
                    }
                    else if (_fileService.Exists(path))
                    {
                        // Removing the partial file matters because the Exists check above would
                        // otherwise accept it as complete on the next call.
                        App.Logger().Trace("Deleting RMix file after failed download: " + path);
                        File.Delete(path);
                    }
                }
            }
            return (pathResult, sampleRate);
        }

        /// <summary>
        /// Album art is cached in the cache directory under the song ID alone, so a different URL
        /// for the same song still returns the first file saved.
        /// </summary>
        public async Task<string> GetAlbumArtPathAsync(int songID, string albumURL, IProgress<double> progress)
        {
            var filename = songID.ToString();
            var path = Path.Combine(_fileService.CacheDirectory, filename);
            if (!_fileService.Exists(path))
            {
                // A failed download returns an empty string rather than the path of a file that
                // was never written.
                if (!(await _rehearsalMixApi.DownloadAsync(albumURL, path, progress, CancellationToken.None)))
                    path = string.Empty;
            }
            return path;
        }

        /// <summary>
        /// When offline, or when the API returns null, the bytes come from the cache copy written
        /// by an earlier successful call to either download method.
        /// </summary>
        public async Task<byte[]> DownloadBytesAsync(string url)
        {
            byte[] bytes = null;
            if (App.Connectivity.IsConnected)
            {
                bytes = await _rehearsalMixApi.DownloadBytesAsync(url);
            }
            bytes = ReadOrCacheBytes(url, bytes);
            return bytes;
        }

        public async Task<byte[]> DownloadBytesWithRetryAsync(string url, int numRetries)
        {
            byte[] bytes = null;
            if (App.Connectivity.IsConnected)
            {
                bytes = await _rehearsalMixApi.DownloadBytesAsyncWithRetry(url, numRetries);
            }
            bytes = ReadOrCacheBytes(url, bytes);
            return bytes;
        }

        /// <summary>
        /// Non-null bytes are written to the cache and returned; null bytes trigger a cache read,
        /// and null is returned when no cached file exists.
        /// </summary>
        public byte[] ReadOrCacheBytes(string url, byte[] bytes)
        {
            try
            {
                // The cache file name is the text after the last slash, so "a/b/c.png" is stored
                // as "c.png"; URLs in different folders with the same final name share one file.
                var filename = url.Split(new char[] { '/' }).LastOrDefault();
                // A URL ending in a slash gives an empty name, so the bytes are returned with no
                // cache read or write.
                if (string.IsNullOrWhiteSpace(filename))
                {
                    return bytes;
                }
                var path = Path.Combine(_fileService.CacheDirectory, filename);
                if (bytes == null)
                {
                    // No network connection; attempt to read from cache
                    if (_fileService.Exists(path))
                        bytes = _fileService.ReadAllBytes(path);
                }
                else
                {
                    // Save to cache
                    _fileService.WriteAllBytes(path, bytes);
                }
            }
            catch (Exception ex)
            {
                // Any read or write error is logged and swallowed, and whatever bytes were already
                // in hand are returned.
                App.Logger().Error(ex, "Error trying to download and cache bytes from " + url);
            }
            return bytes;
        }

        /// <summary>
        /// Does nothing for a blank path or a file that is already gone, so the analytics event is
        /// raised only for files actually deleted.
        /// </summary>
        public async Task DeleteErroredFileAsync(string file)
        {
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
                return;

            Analytics.ChartBuilderEvents.TrackRehearsalMixError(file);
            File.Delete(file);
            var dbResult = await _stemFileInfoRepository.GetAllAsync(ContextType.Account);
            // SingleOrDefault throws if two records share this path; when no record matches, only
            // the file is deleted.
            var dbEntry = dbResult.SingleOrDefault(s => s.Path == file);
            if (dbEntry != null)
            {
                await _stemFileInfoRepository.DeleteAsync(dbEntry.ID, ContextType.Account);
            }
        }

        /// <summary>
        /// Each listed ID maps to its partner in both directions, for example 1245 to 1246 and 1246
        /// to 1245; any other ID gives false with 0.
        /// </summary>
        public bool TryMapPartID(int partID, out int mappedPartID)
        {
            switch (partID)
            {
                case 1245:
                    mappedPartID = 1246;
                    return true;
                case 1246:
                    mappedPartID = 1245;
                    return true;
                case 6:
                    mappedPartID = 1192;
                    return true;
                case 1192:
                    mappedPartID = 6;
                    return true;
                case 11:
                    mappedPartID = 1201;
                    return true;
                case 1201:
                    mappedPartID = 11;
                    return true;
                case 103:
                    mappedPartID = 1231;
                    return true;
                case 1231:
                    mappedPartID = 103;
                    return true;
                default:
                    mappedPartID = 0;
                    return false;
            }
        }

        /// <summary>
        /// Seven days from now, pushed to the following Monday when that lands on Friday, Saturday
        /// or Sunday; the time of day is kept.
        /// </summary>
        private DateTime GetExpirationDate()
        {
            var result = DateTime.UtcNow.AddDays(7);
            // Starting on a Friday, seven days later is a Friday, and three more days give a
            // Monday ten days out; starting on a Wednesday, the result is the next Wednesday.
            switch(result.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    result = result.AddDays(3);
                    break;
                case DayOfWeek.Saturday:
                    result = result.AddDays(2);
                    break;
                case DayOfWeek.Sunday:
                    result = result.AddDays(1);
                    break;
            }
            return result;
        }

        /// <summary>
        /// The nested collections are mapped through the overloads below; a null collection in the
        /// DTO makes Select throw.
        /// </summary>
        private SongDetails Parse(PlayerResultDTO dto, int songID, int setlistSongID, int demoSetlistSongID)
        {
            // Select(Parse) resolves to the overload that takes each element's DTO type.
            var arrangementSections = dto.ArrangementSections.Select(Parse).ToArray();
            var partCategories = dto.PartCategories.Select(Parse).ToArray();
            var sections = dto.Sections.Select(Parse).ToArray();
            var stems = dto.Stems.Select(Parse).ToArray();
            return new SongDetails
            {
                Album = dto.Album,
                Album2xUrl = dto.Album2xUrl,
                AlbumUrl = dto.AlbumUrl,
                ArrangementSections = arrangementSections,
                Artist = dto.Artist,
                DemoSetlistSongID = demoSetlistSongID,
                SecondDuration = dto.Duration,
                SetlistSongID = setlistSongID,
                SongID = songID,
                IsPreview = dto.IsPreview,
                OriginalKeyID = dto.OriginalKeyID,
                PartCategories = partCategories,
                Sections = sections,
                SongUrl = dto.SongUrl,
                Stems = stems,
                Title = dto.Title
            };
        }

        private ArrangementSection Parse(ArrangementSectionDTO dto)
        {
            return new ArrangementSection
            {
                Order = dto.Order,
                SetlistSongSectionID = dto.SetlistSongSectionID,
                SongSectionID = dto.SongSectionID
            };
        }

        private PartCategory Parse(PartCategoryDTO dto)
        {
            var parts = dto.Parts.Select(Parse).ToArray();
            return new PartCategory
            {
                CategoryID = dto.CategoryID,
                Parts = parts,
                Title = dto.Title
            };
        }

        private Part Parse(PartDTO dto)
        {
            return new Part
            {
                AnyKey = dto.AnyKey,
                PartID = dto.PartID,
                Title = dto.Title
            };
        }

        /// <summary>
        /// TimeStamp is read as three colon-separated integers: minutes, seconds and milliseconds.
        /// </summary>
        private Section Parse(SectionDTO dto)
        {
            var milliseconds = 0L;
            try
            {
                var time = dto.TimeStamp.Split(':');
                // For "1:05:250", seconds = 5 + 1 * 60 = 65 and milliseconds = 250 + 65 * 1000 =
                // 65250.
                var seconds = int.Parse(time[1]) + (int.Parse(time[0]) * 60);
                milliseconds = int.Parse(time[2]) + (seconds * 1000);
            }
            catch (Exception ex)
            {
                // A missing or non-numeric part is logged, and the section keeps a timestamp of 0
                // instead of failing the whole parse.
                App.Logger().Error(ex, "Cannot parse RehearsalMix section timestamp");
            }
            return new Section
            {
                ColorDark = dto.ColorDark,
                ColorLight = dto.ColorLight,
                SectionID = dto.SectionID,
                MillisecondTimeStamp = milliseconds,
                TypeID = dto.TypeID
            };
        }

        private Stem Parse(StemDTO dto)
        {
            return new Stem
            {
                KeyID = dto.KeyID,
                PartID = dto.PartID,
                PreviewEnd = dto.PreviewEnd,
                PreviewStart = dto.PreviewStart,
                RehearsalMixKeyID = dto.RehearsalMixKeyID,
                StemID = dto.StemID,
                WaveformUrl = dto.WaveformUrl
            };
        }
    }
}
