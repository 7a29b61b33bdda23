/*
 * Manages song arrangements for a library, pairing the arrangements API with an account-context
 * local repository that acts as an offline cache. Create, update and fetch calls go to the API
 * first; on an authenticated result they build an Arrangement and store it through SaveOffline. On
 * failure the result is marked failed and gets no payload. Listing reconciles the cloud list with
 * cached records when refreshing online, and reading prefers a downloaded cached copy. Deletion
 * removes the cached copy only after the API delete succeeds.
 */
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO.Arrangements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public class ArrangementsService : IArrangementsService
    {
        IArrangementsAPI _api { get; }
        IArrangementRepository _arrangementRepository { get; }

        public ArrangementsService(IArrangementsAPI api, IArrangementRepository arrangementRepository)
        {
            _api = api;
            _arrangementRepository = arrangementRepository;
        }

        public async Task<ArrangementDetailResult> CreateAsync(int libraryID, string title, IList<SetlistSongSection> sections)
        {
            var result = new ArrangementDetailResult();
            ArrangementSaveResultDTO saveResult = await _api.CreateAsync(libraryID, title, sections);

            // Success needs both an authenticated response and a non-null sections list; otherwise
            // the result fails and nothing is cached.
            if (saveResult.Type == ApiResultType.Authenticated && saveResult.Sections != null)
            {
                // Sections keep the order the API returned; unlike GetFromApiAsync, no sort by
                // Order is applied.
                var sectionsList = saveResult.Sections.Select(s => new ArrangementSection(s.ArrangementSectionID, s.SongSectionID, s.SectionID, s.Order)).ToArray();

                result.Payload = new Arrangement(saveResult.ID, saveResult.Version, title, libraryID, sectionsList, true);
				await SaveOffline(result.Payload);
            }
            else
            {
                result.Fail("Failed to create arrangement via API");
            }

            return result;
        }


        public async Task<ArrangementListResult> GetListAsync(int libraryID, int selectedArrangementID, string selectedArrangementTitle, int selectedArrangementVersion, bool shouldRefresh)
        {
            // Local arrangements are loaded first because both branches need them: the cloud path
            // reconciles against them, and the offline path returns them as they are.
            var localArrangements = await GetLocalArrangementsList(libraryID);
            List<ArrangementListItem> results;
            if (shouldRefresh &&  App.Connectivity.IsConnected)
            {
                results = await GetCloudArrangementsList(libraryID, localArrangements);
            }
            else
            {
                results = localArrangements.Select(a => new ArrangementListItem(a.ID, a.Title, a.IsDownloaded, a.Version)).ToList();
            }

            // Makes sure the selected arrangement appears even when neither the cloud nor the
            // cache returned it: it is cached from the caller's ID, title and version, then
            // appended. For example, selected ID 42 missing from a three-item list yields four
            // items; an ID of 0 or less skips this step.
            if (selectedArrangementID > 0 && !results.Any(a => a.ID == selectedArrangementID))
            {
                var selectedArrangement = new Arrangement
                {
                    ID = selectedArrangementID,
                    Version = selectedArrangementVersion,
                    Title = selectedArrangementTitle,
                    LibraryID = libraryID
                };
                await SaveOffline(selectedArrangement);
                results.Add(selectedArrangement.AsArrangementListItem());
            }

            return new ArrangementListResult { Payload = results };
        }

        public async Task<ArrangementDetailResult> GetAsync(int arrangementID, bool restoreFromCloud = false)
        {
            ArrangementDetailResult result;
            var arrangement = await _arrangementRepository.GetAsync(arrangementID, ContextType.Account);
            // The API is called when there is no cached record, when the cached one is not marked
            // downloaded, or when restoreFromCloud is set. A failed API call gives a failed
            // result, with no fallback to the cache.
            if (arrangement == null || !arrangement.IsDownloaded || restoreFromCloud)
            {
                result = await GetFromApiAsync(arrangementID);
            }
            else
            {
                result = new ArrangementDetailResult(){Payload = arrangement};
            }

            return result;
        }

        public async Task<ArrangementDetailResult> UpdateAsync(int arrangementID, int libraryID, string title, IList<SetlistSongSection> sections)
        {
            ArrangementDetailResult result = new ArrangementDetailResult();
            ArrangementSaveResultDTO saveResult = await _api.UpdateAsync(arrangementID, libraryID, title, sections);

            if (saveResult.Type == ApiResultType.Authenticated && saveResult.Sections != null)
            {
                var sectionsList = saveResult.Sections.Select(s => new ArrangementSection(s.ArrangementSectionID, s.SongSectionID, s.SectionID, s.Order)).ToArray();

                result.Payload = new Arrangement(saveResult.ID, saveResult.Version, title, libraryID, sectionsList, true);
				await SaveOffline(result.Payload);
            }
            else
            {
                result.Fail("Failed to update arrangement via API");
            }

            return result;
        }

        public async Task<LogicResultBase> DeleteAsync(int arrangementID)
        {
            LogicResultBase result = new LogicResultBase();

            var apiResult = await _api.DeleteAsync(arrangementID);

            // The cached record is deleted only after the API confirms, so a failed remote delete
            // leaves the cache unchanged.
            if (apiResult.Type == ApiResultType.Authenticated)
            {
                await _arrangementRepository.DeleteAsync(arrangementID, ContextType.Account);
            }
            else
            {
                result.Fail("Failed to delete arrangement via API");
            }

            return result;
        }

        private async Task<ArrangementDetailResult> GetFromApiAsync(int arrangementID)
        {
            ArrangementDetailResult result = new ArrangementDetailResult();

            ArrangementDetailResultDTO getResult = await _api.GetAsync(arrangementID);

            if (getResult.Type == ApiResultType.Authenticated)
            {
                // Sorted by Order so a fetched arrangement lists its sections in sequence,
                // whatever order the API sent them in.
                var sectionsList = getResult.Sections.Select(s => new ArrangementSection(s.ArrangementSectionID, s.SongSectionID, s.SectionID, s.Order)).OrderBy(s => s.Order).ToArray();

                result.Payload = new Arrangement(getResult.ID, getResult.Version, getResult.Title, getResult.LibraryID, sectionsList, true);
				await SaveOffline(result.Payload);
            }
            else
            {
                result.Fail("Failed to get arrangement from API");
            }

            return result;
        }

        /// <summary>
        /// Save a copy of this arrangement to the device.
        /// </summary>
        private async Task SaveOffline(Arrangement arrangement)
        {
            App.Logger().Trace($"Saving annotation {arrangement.Title} version {arrangement.Version} to repository");

            await _arrangementRepository.SaveAsync(arrangement, ContextType.Account);
        }

        /// <summary>
        /// Rebuilds the list from the cloud and brings the cache in line with it. A cached
        /// arrangement whose version differs from the cloud one is replaced by a placeholder marked
        /// not downloaded, so the next GetAsync fetches it again. One with a matching version keeps
        /// its cached record, and only its title is refreshed. Cloud entries missing locally are
        /// cached as placeholders that are not downloaded.
        /// </summary>
        private async Task<List<ArrangementListItem>> GetCloudArrangementsList(int libraryID, IEnumerable<Arrangement> localArrangements)
        {            
            var listResult = await _api.GetListAsync(libraryID);
            if (listResult.Type == ApiResultType.Authenticated)
            {
                var arrangementListItems = new List<ArrangementListItem>();
                foreach (var arrangementResult in listResult.Arrangements)
                {
                    var localArrangement = localArrangements.FirstOrDefault(x => x.ID == arrangementResult.ID);
                    if (localArrangement != null)
                    {
                        if (arrangementResult.Version != localArrangement.Version)
                        {
                            localArrangement = new Arrangement {ID = arrangementResult.ID, Title = arrangementResult.Title, LibraryID = libraryID, IsDownloaded = false};
                        }
                        localArrangement.Title = arrangementResult.Title;
                        await SaveOffline(localArrangement);
                    }
                    else
                    {
                        var newArr = new Arrangement {ID = arrangementResult.ID, Title = arrangementResult.Title, LibraryID = libraryID, IsDownloaded = false};
                        await SaveOffline(newArr);
                    }
                    // IsDownloaded is false both for new entries, where localArrangement is null,
                    // and for replaced stale ones; only an unchanged cached arrangement keeps its
                    // own flag.
                    var item = new ArrangementListItem(arrangementResult.ID, arrangementResult.Title, localArrangement?.IsDownloaded ?? false, arrangementResult.Version);
					arrangementListItems.Add(item);
                }

                // Cached arrangements for this library that the cloud list no longer contains are
                // deleted, so the cache mirrors the cloud list.
                var arrangementsToDelete = localArrangements.Where(a => listResult.Arrangements.Any(a2 => a.ID == a2.ID) == false);
                foreach (var arrangement in arrangementsToDelete)
                {
                    await _arrangementRepository.DeleteAsync(arrangement.ID, ContextType.Account);
                }

                return arrangementListItems;
            }

            // When the list call is not authenticated, the cached list is returned and nothing is
            // saved or deleted.
            return localArrangements.Select(a => new ArrangementListItem(a.ID, a.Title, a.IsDownloaded, a.Version)).ToList();
        }

        private async Task<IEnumerable<Arrangement>> GetLocalArrangementsList(int libraryID)
        {
            var allLocalArrangements = await _arrangementRepository.GetAllAsync(ContextType.Account);
            // The repository returns every account arrangement, so the library filter is applied
            // here; the query is lazy and runs again each time it is enumerated.
            var localArrangements = allLocalArrangements.Where(a => a.LibraryID == libraryID);
            return localArrangements;
        }
    }
}
