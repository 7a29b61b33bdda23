/*
 * Keeps downloaded rehearsal mix stem files in the cache directory consistent with their
 * repository records and within a size limit. Construction subscribes to
 * ApplicationInitializedMessage, and that message starts two background tasks through the
 * platform: one reconciles disk with repository and trims storage, the other removes JS RMix files
 * after an upgrade. Reconciliation deletes files with no record, deletes records whose file is
 * gone, totals the remaining sizes in megabytes and, when the total reaches a threshold derived
 * from free device space, deletes the least recently accessed files until the excess is covered.
 */
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public class RehearsalMixFileCleanupService
    {
        private readonly IPlatform _platform;
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly IRehearsalMixStemFileInfoRepository _stemFileInfoRepository;
        private readonly IFileService _fileService;

        /// <summary>
        /// Threshold in megabytes, kept unless current files plus free space fall below it.
        /// </summary>
        private const double DEFAULT_THRESHOLD_STORAGE = 500;

        public RehearsalMixFileCleanupService(ISystemInfoProvider systemInfoProvider, IPlatform platform,
            IRehearsalMixStemFileInfoRepository stemFileInfoRepository, IFileService fileService)
        {
            this._platform = platform;
            this._systemInfoProvider = systemInfoProvider;
            this._stemFileInfoRepository = stemFileInfoRepository;
            this._fileService = fileService;

            App.Messenger.Register<ApplicationInitializedMessage>(this, HandleApplicationInitializedMessage);
        }

        private void HandleApplicationInitializedMessage(ApplicationInitializedMessage message)
        {
            _platform.RunTask(CleanupOldRehearsalMixFiles);

            _platform.RunTask(DeleteJSRMixFilesAsync);
        }

        /// <summary>
        /// Any exception in the pass is logged and swallowed, so a failure part way leaves whatever
        /// deletions already happened in place.
        /// </summary>
        private async void CleanupOldRehearsalMixFiles()
        {
            try
            {
                var rehearsalMixFilePath = Path.Combine(_fileService.CacheDirectory, _fileService.RehearsalMixFilesDirectory);

                if (Directory.Exists(rehearsalMixFilePath))
                {
                    var stemFileInfoList = await _stemFileInfoRepository.GetAllAsync(ContextType.Account);
                    var filePathsFromRepo = stemFileInfoList.Select(x => x.Path).ToList();
                    var rehearsalMixFiles = Directory.EnumerateFiles(rehearsalMixFilePath).ToList();

                    // Paths match only by exact string equality, so a record must store its path
                    // in the same form Directory.EnumerateFiles returns, the directory combined
                    // with the file name.
                    var orphanedFilesOnDisc = rehearsalMixFiles.Where(x => !filePathsFromRepo.Contains(x)).ToList();
                    RemoveOrphanedFilesOnDisc(orphanedFilesOnDisc);

                    if (orphanedFilesOnDisc?.Any() == true)
                    {
                        // Re-read so the listing reflects the disk after the orphans are deleted.
                        rehearsalMixFiles = Directory.EnumerateFiles(rehearsalMixFilePath).ToList();
                    }

                    var totalFileSize = 0.0;
                    // Iterates a copy because records are removed from stemFileInfoList inside the
                    // loop, and removing from the list being enumerated would throw.
                    foreach (var stemInfo in stemFileInfoList.ToList())
                    {
                        var existsOnFileSystem = rehearsalMixFiles?.Any(x => x == stemInfo.Path) ?? false;

                        if (existsOnFileSystem)
                        {
                            // Guards against the file disappearing between the directory listing
                            // and this size read.
                            if (File.Exists(stemInfo.Path))
                            {
                                var fileInfo = new FileInfo(stemInfo.Path);
                                // Bytes to megabytes, e.g. 5,242,880 bytes gives 5.0.
                                var fileSize = fileInfo.Length / 1024.0 / 1024.0;
                                totalFileSize += fileSize;
                            }
                        }
                        else
                        {
                            stemFileInfoList.Remove(stemInfo);
                            await _stemFileInfoRepository.DeleteAsync(stemInfo.ID, ContextType.Account);
                        }
                    }

                    var totalFileStorageThreshold = ResolveTotalFileStorageThreshold(totalFileSize);

                    // Example: 600 MB of files with 1000 MB free keeps the 500 MB threshold, so
                    // 100 MB is passed on as the amount to delete.
                    if (totalFileSize >= totalFileStorageThreshold)
                    {
                        var totalSizeToDelete = totalFileSize - totalFileStorageThreshold;
                        await DeleteOldestRMixFilesAsync(totalSizeToDelete, stemFileInfoList);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Error trying to cleanup old RMix files");
            }
        }

        private void RemoveOrphanedFilesOnDisc(List<string> orphanedFilesOnDisc)
        {
            foreach (var file in orphanedFilesOnDisc)
            {
                File.Delete(file);
            }
        }

        private async Task DeleteOldestRMixFilesAsync(double totalSizeToDelete, List<StemFileInfo> stemFileInfoList)
        {
            // Oldest LastAccessTimeUtc first, so the least recently used mixes go first; the loop
            // ends when the list runs out or the deleted total exceeds the target.
            var orderedStemInfoList = stemFileInfoList.OrderBy(x => x.LastAccessTimeUtc).ToList();

            var sizeOfDeletedFiles = 0.0;
            var deletedFileCount = 0;

            do
            {
                var file = orderedStemInfoList.FirstOrDefault();
                if (file == null)
                {
                    break;
                }

                App.Logger().Trace($"deleting rmix file {file.Path}");

                await _stemFileInfoRepository.DeleteAsync(file.ID, ContextType.Account);
                orderedStemInfoList.Remove(file);

                // Length is read before File.Delete because FileInfo.Length throws once the file
                // no longer exists.
                var fileInfo = new FileInfo(file.Path);
                sizeOfDeletedFiles += (fileInfo.Length / 1024.0 / 1024.0);

                File.Delete(file.Path);
                deletedFileCount += 1;
            }
            while (sizeOfDeletedFiles <= totalSizeToDelete);

            App.Logger().Trace($"Deleted {deletedFileCount} files. Total Size {sizeOfDeletedFiles}Mb");
        }

        /// <summary>
        /// Returns the 500 MB default unless current files plus free space fall below it, and then
        /// half of whichever of the two is larger. Example: 300 MB of files and 100 MB free give
        /// 400, below 500, so the threshold becomes 150 and 150 MB is to be deleted. On any error
        /// reading device info the default is returned.
        /// </summary>
        private double ResolveTotalFileStorageThreshold(double currentRmixFileStorage)
        {
            var totalFileStorageThreshold = DEFAULT_THRESHOLD_STORAGE;

            try
            {
                // Divided the same way as file lengths so both values are compared in one unit.
                var disSpaceAvailable = _systemInfoProvider.DeviceInfo.AvailableStorageValue / 1024.0 / 1024.0;
                var possibleTotalFileStorage = currentRmixFileStorage + disSpaceAvailable;

                if (possibleTotalFileStorage < totalFileStorageThreshold)
                {
                    totalFileStorageThreshold = currentRmixFileStorage > disSpaceAvailable
                    ? currentRmixFileStorage / 2.0
                    : disSpaceAvailable / 2.0;
                }

                App.Logger().Trace($"Rmix File Check: Threshold [{totalFileStorageThreshold}] Available Disk Space[{disSpaceAvailable}] Current Rmix Files[{currentRmixFileStorage}]");
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "error calculating rmix file threshold");
            }

            return totalFileStorageThreshold;
        }

        private async void DeleteJSRMixFilesAsync()
        {
            // A missing or unparseable previous build leaves 0, which passes the comparison; the
            // deletion then runs only on the first launch of the current build.
            _ = int.TryParse(Xamarin.Essentials.VersionTracking.PreviousBuild, out int previousBuildAsInt);
            if (previousBuildAsInt < 24000 &&
                Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                try
                {
                    await _stemFileInfoRepository.DeleteJSFilesAsync();
                }
                catch (Exception ex)
                {
                    App.Logger().Error(ex, "Error trying to delete JS RMix files");
                }
            }
        }
    }
}
