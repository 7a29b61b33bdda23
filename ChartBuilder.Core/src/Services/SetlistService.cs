/*
 * Manages setlists for the app by combining a remote API with two local stores: one holds server
 * copies and the other holds locally edited copies. Reads prefer the edited copy, then the server
 * copy, then the API. Every edit first promotes the setlist into the edited store through
 * GetModifiedSetlistAsync, which removes the server copy, and then saves and broadcasts a
 * SetlistUpdatedMessage. UploadModifiedSetlistAsync sends the edits to the API, clears both local
 * copies and stores the server's answer as the new server copy. List fetches merge cloud results
 * with local copies, flagging newer cloud versions and setlists that have gone from the cloud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Stateless apart from the injected services and the two static fields below, so several
    /// instances share the people-list lock and the demo cache key.
    /// </summary>
    public class SetlistService : ISetlistService
    {
        private readonly IChartBuilderAPI _api;
        private readonly ISetlistRepository _setlistRepository;
        /// <summary>
        /// Store for setlists with local edits not yet uploaded; a setlist found here takes
        /// precedence over the _setlistRepository copy in every read.
        /// </summary>
        private readonly IModifiedSetlistRepository _modifiedSetlistRepository;
        private readonly IReferenceDataService _referenceDataService;
        private readonly IChartSettingsService _chartSettingsService;
        private readonly ICacheService _cacheService;
        private readonly IAccountRefreshService _accountRefreshService;
        /// <summary>
        /// Static, so GetPeopleForSetlistAsync runs one call at a time across all instances of this
        /// service.
        /// </summary>
        private static readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One key for the demo setlist whatever siteID is passed to GetDemoSetlistAsync.
        /// </summary>
        private static string DEMO_SETLIST_CACHE_KEY = "DemoSetlist";

        public SetlistService(IChartBuilderAPI api, ISetlistRepository setlistRepository, IModifiedSetlistRepository modifiedSetlistRepository, IReferenceDataService referenceDataService, IChartSettingsService chartSettingsRepo, ICacheService cacheService, IAccountRefreshService accountRefreshService)
        {
            _api = api;
            _setlistRepository = setlistRepository;
            _modifiedSetlistRepository = modifiedSetlistRepository;
            _referenceDataService = referenceDataService;
            _chartSettingsService = chartSettingsRepo;
            _cacheService = cacheService;
            _accountRefreshService = accountRefreshService;
        }

        public async Task<SetlistLiteResult> CreateSetlistAsync(string title, DateTime date, bool isPinned, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times, string description = null, string tag = null)
        {
            var result = new SetlistLiteResult();

            // Creation needs the server to assign the ID, so there is no offline path; the result
            // fails with the internet-required text.
            if (App.Connectivity.IsConnected)
            {
                CreateResultDTO createdResult;
                // A pinned setlist is created with projected and streamed false, service type 0
                // and no service times, whatever the caller passed; CopySetlistAsync and
                // UploadModifiedSetlistAsync apply the same rule.
                if (isPinned)
                {
                    createdResult = await _api.CreateSetlistAsync(title, date, description, tag, false, false, 0, Enumerable.Empty<ServiceTime>(), isPinned);
                }
                else
                {
                    createdResult = await _api.CreateSetlistAsync(title, date, description, tag, projected, streamed, serviceTypeID, times, isPinned);
                }

                if (createdResult.Type == ApiResultType.Authenticated)
                {
                    // Fetches the new setlist in full with overwriteExisting true, so the server
                    // copy is also written to _setlistRepository before the light view is built.
                    var setlistResult = await GetSetlistFromApiAsync(createdResult.ID.Value, true);
                    if (setlistResult.IsSuccess)
                    {
                        // SongCount is counted from the fetched songs rather than taken from a
                        // stored count.
                        var setlist = new SetlistLite
                        {
                            ID = setlistResult.Payload.ID,
                            Title = setlistResult.Payload.Title,
                            SetlistDate = setlistResult.Payload.SetlistDate,
                            SongCount = setlistResult.Payload.Songs.Count(),
                            Version = setlistResult.Payload.Version,
                            IsPinned = setlistResult.Payload.IsPinned,
                            Projected = setlistResult.Payload.Projected,
                            Streamed = setlistResult.Payload.Streamed,
                            ServiceTypeID = setlistResult.Payload.ServiceTypeID,
                        };
                        foreach (var song in setlistResult.Payload.Songs)
                        {
                            var setlistSong = new SetlistSongLite()
                            {
                                ID = song.ID,
                                Name = song.Title,
                                LanguageID = song.OriginalLanguageID,
                                Version = song.Version,
                                ImageUrlThumb = song.ImageUrlThumb,
                                ImageUrlFull = song.ImageUrlFull,
                            };
                            setlist.Songs.Add(setlistSong);
                        }
                        result.Payload = setlist;
                    }
                    else
                    {
                        result.Fail(setlistResult.Message);
                    }
                }
                else
                {
                    result.Fail(createdResult.Message);
                }
            }
            else
            {
                result.Fail(AppResources.InternetRequiredMessageText);
            }

            return result;
        }

        public async Task<SetlistResult> EditSetlistAsync(int setlistID, string title, DateTime date, bool isPinned, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times)
        {
            var result = new SetlistResult();
            // May create the edited copy from the stored or server copy; null means no copy could
            // be obtained at all.
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist != null)
            {
                modifiedSetlist.SetlistDate = date;
                modifiedSetlist.Title = title;
                modifiedSetlist.IsPinned = isPinned;
                modifiedSetlist.Description = description;
                modifiedSetlist.Tag = tag;
                modifiedSetlist.Projected = projected;
                modifiedSetlist.Streamed = streamed;
                modifiedSetlist.ServiceTypeID = serviceTypeID;
                // Only metadata changes here; songs, their order and the duration stay as they
                // were in the edited copy.
                modifiedSetlist.Times = times;
                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
            }

            result.Payload = modifiedSetlist;
            // A failure here carries no message text, unlike failures that come from API results.
            result.Type = modifiedSetlist == null ? LogicResultType.Failed : LogicResultType.Success;

            if (result.IsSuccess)
                App.Messenger.Send(new SetlistUpdatedMessage(result.Payload) { IgnoreSetlistRebuild = true });

            return result;
        }

        /// <summary>
        /// Talks to the API directly with no connectivity check, and the parsed copy it returns is
        /// not saved to either local store.
        /// </summary>
        public async Task<SetlistResult> CopySetlistAsync(int setlistID, string title, DateTime date, bool isPinned, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times)
        {
            var result = new SetlistResult();
            SetlistResultDTO setlistResultDTO;
            if (isPinned)
            {
                setlistResultDTO = await _api.CopySetlistAsync(setlistID, title, date, isPinned, description, tag, false, false, 0, Enumerable.Empty<ServiceTime>());
            }
            else
            {
                setlistResultDTO = await _api.CopySetlistAsync(setlistID, title, date, isPinned, description, tag, projected, streamed, serviceTypeID, times);
            }

            if (setlistResultDTO.Type == ApiResultType.Authenticated)
            {
                result.Payload = Parse(setlistResultDTO);
            }
            else
            {
                result.Fail(setlistResultDTO.Message);
            }

            return result;
        }

        public async Task<SetlistResult> GetDemoSetlistAsync(int siteID)
        {
            var result = new SetlistResult();

            var cachedSetlist = _cacheService.Get<Setlist>(DEMO_SETLIST_CACHE_KEY);

            // A cache hit returns the cached instance itself, so resetting SetlistDate to now also
            // changes the cached object.
            if (cachedSetlist != null)
            {
                result.Payload = cachedSetlist;
                result.Payload.SetlistDate = DateTime.Now;
            }
            else
            {
                var setlistResultDTO = await _api.FetchDemoSetlistAsync(siteID);
                if (setlistResultDTO.Type == ApiResultType.Authenticated)
                {
                    result.Payload = Parse(setlistResultDTO);
                    // An authenticated response that parses to ID 0 is treated as an error, so an
                    // empty demo setlist is never cached.
                    if (result.Payload.ID == 0)
                    {
                        result.Fail(AppResources.GenericErrorMessageText);
                        result.Type = LogicResultType.Failed;
                        return result;
                    }
                    result.Payload.IsDemoSetlist = true;
                    result.Payload.SetlistDate = DateTime.Now;
                    // Cached for one day from now, marked as a demo and dated today; later hits
                    // within that day skip the API.
                    _cacheService.Set(DEMO_SETLIST_CACHE_KEY, result.Payload, DateTime.Now.AddDays(1));
                }
                else
                {
                    result.Fail(setlistResultDTO.Message);
                }
            }
            return result;
        }

        public async Task<LogicResultBase> DeleteSetlistAsync(int setlistID)
        {
            // The server delete comes first; local copies and chart settings are removed only
            // after the server confirms it.
            var deletedResult = await _api.DeleteSetlistAsync(setlistID);
            var result = new LogicResultBase();

            if (deletedResult.Type == ApiResultType.Authenticated)
            {
                await DeleteLocalSetlistAsync(setlistID, true);
                // Clears the app-wide current setlist when it is the one just deleted, so nothing
                // keeps showing a setlist that no longer exists.
                if (App.CurrentSetlist?.ID == setlistID)
                {
                    App.CurrentSetlist = null;
                }
            }
            else
            {
                result.Fail(deletedResult.Message);
            }

            return result;
        }

        /// <summary>
        /// Looks in the edited store, then the server-copy store, and only calls the API when
        /// neither holds the setlist. A cached copy may then be checked against the server for a
        /// newer version.
        /// </summary>
        public async Task<SetlistResult> GetSetlistAsync(int id, bool isDeleted = false, bool autoUpdate = true, int? version = null)
        {
            var result = new SetlistResult();
            var modifiedSetlist = await _modifiedSetlistRepository.GetAsync(id);
            var setlist = await _setlistRepository.GetAsync(id);

            if (modifiedSetlist != null)
            {
                result.Payload = modifiedSetlist;
                if (setlist != null)
                {
                    // The offline flag lives on the server copy, so it is copied onto the edited
                    // copy in memory; it is not saved here.
                    modifiedSetlist.IsSetlistOffline = setlist.IsSetlistOffline;
                }
                // The edited copy's cloud-deleted flag overrides the caller's isDeleted, which
                // stops update checks for setlists already known to be gone.
                isDeleted = modifiedSetlist.SetlistDeletedInCloud;
            }
            else if (setlist != null)
            {
                result.Payload = setlist;
            }
            if (result.Payload == null)
            {
                if (App.Connectivity.IsConnected)
                {
                    // Nothing cached: the fetched setlist replaces the empty result and is also
                    // saved to _setlistRepository.
                    result = await GetSetlistFromApiAsync(id);
                }
                else
                {
                    result.Fail(AppResources.InternetRequiredMessageText);
                }
            }
            else
            {
                if (version.HasValue)
                {
                    // A known version overrides autoUpdate: with local version 5, passing 5 skips
                    // the check and passing 6 runs it.
                    autoUpdate = result.Payload.Version != version.GetValueOrDefault();
                }
                if (!isDeleted && autoUpdate)
                {
                    // Uses the async internet check rather than the IsConnected flag tested above
                    // before the check runs.
                    if ((await App.Connectivity.HasInternetConnectionAsync()))
                    {
                        await CheckForSetlistUpdatesAsync(result.Payload);
                    }
                }
            }
            return result;
        }

        public async Task CheckForSetlistUpdatesAsync(Setlist localSetlist)
        {
            if (!App.Connectivity.IsConnected)
                return;

            // A setlist already flagged as deleted in the cloud is not requested again.
            if (localSetlist?.SetlistDeletedInCloud == true)
                return;//If a setlist is deleted in the cloud, do not retry to fetch it

            // overwriteExisting false keeps a stored server copy intact. A setlist that exists
            // only in the edited store has no stored copy, so its server copy is written back to
            // _setlistRepository.
            var result = await GetSetlistFromApiAsync(localSetlist.ID, false);
            if (result.IsSuccess && localSetlist != null)
            {
                // Local version 3 against server version 4 sets NewVersionAvailable and copies the
                // change note; equal or older server versions clear the flag. These flags change
                // only the object passed in and are not saved here.
                localSetlist.NewVersionAvailable = localSetlist.Version < result.Payload.Version;
                if (localSetlist.NewVersionAvailable)
                    localSetlist.NewVersionChangeNote = result.Payload.ChangeNote;
            }
            else
            {
                if (localSetlist != null)
                {
                    // Set true only when the API reported SetlistNotFound; any other failure
                    // resets the flag to false.
                    localSetlist.SetlistDeletedInCloud = result.SetlistNotFound;
                }
                App.Logger().Error($"Was not able to check for Setlist updates {result.Message}");
            }
        }

        public async Task<SetlistListResult> GetOfflineSetlistsAsync(DateTime startDate, DateTime endDate)
        {
            var result = new SetlistListResult();

            App.Logger().Trace("Getting setlist list from offline repo");

            try
            {
                var offlineSetlists = await _setlistRepository.GetAllAsync();

                // Date bounds are inclusive, and pinned setlists are kept whatever their date.
                offlineSetlists = offlineSetlists.Where(s => (s.SetlistDate >= startDate && s.SetlistDate <= endDate) || s.IsPinned).ToList();

                // Edited copies go through the same filter, then replace any server copy with the
                // same ID, so each setlist appears once and in its edited form.
                var modifiedSetlists = (await _modifiedSetlistRepository.GetAllAsync()).Where(s => (s.SetlistDate >= startDate && s.SetlistDate <= endDate) || s.IsPinned).ToList();
                foreach (var modifiedSetlist in modifiedSetlists)
                {
                    var model = offlineSetlists.FirstOrDefault(s => s.ID == modifiedSetlist.ID);
                    if (model != null)
                    {
                        offlineSetlists.Remove(model);
                    }

                    offlineSetlists.Add(modifiedSetlist);
                }


                var setlistList = new List<SetlistLite>();

                foreach (var setlistModel in offlineSetlists)
                {
                    // Passes no team members because they come only from the API.
                    var setlist = setlistModel.AsSetlistLite(null);

                    setlistList.Add(setlist);
                }

                result.Payload = setlistList;
                App.Logger().Trace($"Fetched {result.Payload?.Count} setlists from the offline repo");
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Exception occurred while retrieving setlist cache");
                result.Fail(AppResources.GenericErrorMessageText);
            }
            return result;
        }

        /// <summary>
        /// Builds a merged list. Cloud setlists come in as light entries; local copies, with edits
        /// taking precedence, then replace matching cloud entries and are flagged for newer cloud
        /// versions or cloud deletion. The list is then sorted.
        /// </summary>
        public async Task<SetlistListResult> FetchSetlistsAsync(DateTime startDate, DateTime endDate, int? languageID = null, string search = "")
        {
            var result = new SetlistListResult();

            if (App.Connectivity.IsConnected)
            {
                App.Logger().Trace("Fetching Setlist list from api");
                var setlistsResult = await _api.GetSetlistListAsync(startDate, endDate, languageID, search);

                if (setlistsResult.Type == ApiResultType.Authenticated)
                {
                    var setlists = setlistsResult.Setlists;
                    var setlistList = new List<SetlistLite>();

                    foreach (var setlistModel in setlists)
                    {
                        var setlist = new SetlistLite
                        {
                            ID = setlistModel.ID,
                            Title = setlistModel.Title,
                            SetlistDate = setlistModel.SetlistDate.ToLocalTime(),
                            Version = setlistModel.Version,
                            SongCount = setlistModel.SongCount,
                            Duration = setlistModel.Duration,
                            IsPinned = setlistModel.Pinned,
                            ChangeNote = setlistModel.ChangeNote,
                            Projected = setlistModel.Projected,
                            Streamed = setlistModel.Streamed,
                            Reported = setlistModel.Reported,
                            ServiceTypeID = setlistModel.ServiceTypeID,
                        };

                        setlistModel.Songs.ForEach(s => setlist.Songs.Add(new SetlistSongLite
                        {
                            ID = s.ID,
                            Name = s.Name,
                            Version = s.Version,
                            LanguageID = s.LanguageID,
                            ImageUrlThumb = s.ImageUrlThumb,
                            ImageUrlFull = s.ImageUrlFull,
                        }));

                        setlistModel.TeamMembers.ForEach(s => setlist.TeamMembers.Add(new SetlistTeamMember
                        {
                            Name = s.Name,
                            ImageURL = s.ImageUrlFull,
                        }));

                        setlistList.Add(setlist);
                    }

                    // Local stores are read in full without a date filter; the range is applied in
                    // the loop below.
                    var modifiedSetlists = await _modifiedSetlistRepository.GetAllAsync();
                    var localSetlists = await _setlistRepository.GetAllAsync();

                    foreach (var modifiedSetlist in modifiedSetlists)
                    {
                        // Same merge as the offline list: an edited copy replaces the server copy
                        // with the same ID.
                        var model = localSetlists.FirstOrDefault(s => s.ID == modifiedSetlist.ID);
                        if (model != null)
                        {
                            localSetlists.Remove(model);
                        }

                        localSetlists.Add(modifiedSetlist);
                    }

                    foreach (var localSetlist in localSetlists)
                    {
                        List<SetlistTeamMember> teamMembers = null;

                        // A matching cloud entry is removed and later replaced by the local copy.
                        // Its team members are kept because local copies have none.
                        var cloudSetlist = setlistList.FirstOrDefault(s => s.ID == localSetlist.ID);
                        if (cloudSetlist != null)
                        {
                            teamMembers = cloudSetlist.TeamMembers;
                            setlistList.Remove(cloudSetlist);
                            localSetlist.NewVersionAvailable = cloudSetlist.Version > localSetlist.Version;
                            // The change note is copied even when no newer version exists.
                            localSetlist.NewVersionChangeNote = cloudSetlist.ChangeNote;
                        }
                        else if (localSetlist.SetlistDate <= endDate && localSetlist.SetlistDate >= startDate)
                        {
                            localSetlist.SetlistDeletedInCloud = true;

                            // The flag is saved to whichever store the copy came from, so edited
                            // copies stay in the edited store.
                            if (localSetlist is ModifiedSetlist modifiedSetlist)
                            {
                                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
                            }
                            else
                            {
                                await _setlistRepository.SaveAsync(localSetlist);
                            }
                        }

                        // Local copies are listed only if in range or pinned; cloud entries
                        // without a local copy stay in the list as fetched.
                        if ((localSetlist.SetlistDate <= endDate && localSetlist.SetlistDate >= startDate) || localSetlist.IsPinned)
                        {
                            var setlistObj = localSetlist.AsSetlistLite(teamMembers);

                            setlistList.Add(setlistObj);
                        }
                    }

                    // Pinned setlists always come first. A range starting today or later sorts
                    // soonest first; a range starting in the past sorts most recent first.
                    if (startDate >= DateTime.Today)
                    {
                        result.Payload = setlistList.OrderByDescending(p => p.IsPinned).ThenBy(p => p.SetlistDate).ToList();
                    }
                    else
                    {
                        result.Payload = setlistList.OrderByDescending(p => p.IsPinned).ThenByDescending(p => p.SetlistDate).ToList();
                    }

                    // Each successful list fetch passes the user's returned role on, so a role
                    // change can refresh the account.
                    await _accountRefreshService.RefreshOnRoleChangeAsync(setlistsResult.UserRole);
                }
                else
                {
                    result.Fail(setlistsResult.Message);
                }
            }
            else
            {
                // Unlike the other offline failures, this message is a literal string rather than
                // a resource.
                result.Fail("Device is offline");
            }

            return result;
        }

        public async Task<LogicResultBase> ReorderSetlistAsync(int setlistID, List<SetlistSong> reorderedSongs)
        {
            var result = new LogicResultBase();

            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist == null)
            {
                result.Fail(AppResources.GenericErrorMessageText);
                return result;
            }

            //Update Setlist Binding
            modifiedSetlist.Songs.Clear();
            modifiedSetlist.Songs.AddRange(reorderedSongs);
            await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
            // Sent with only the setlist, unlike the key and arrangement changes, which pass true
            // as well.
            App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist));

            return result;
        }

        /// <summary>
        /// Pure API pass-through; no local copy is touched.
        /// </summary>
        public async Task<LogicResultBase> UpdateSetlistPeopleAsync(int setlistID, List<int> userIDs)
        {
            var result = new LogicResultBase();

            var setlistResult = await _api.UpdateSetlistPeopleAsync(setlistID, userIDs);
            if (setlistResult.Type != ApiResultType.Authenticated)
                result.Fail(setlistResult.Message);

            return result;
        }

        public async Task<PagedListResult<SetlistPerson>> GetPeopleForSetlistAsync(int setlistID, int pageNumber, string searchString = "")
        {
            // ConfigureAwait(false) lets the rest of the method continue on any thread; the
            // finally block releases the lock even when the API call throws.
            await _mutex.WaitAsync().ConfigureAwait(false);

            try
            {
                var listResult = await _api.GetPeopleForSetlistAsync(setlistID, pageNumber, searchString);
                var result = new PagedListResult<SetlistPerson>();

                if (listResult.Type == ApiResultType.Authenticated)
                {
                    // Paging values come straight from the API response; a failed call leaves them
                    // unset.
                    result.Payload = Parse(listResult);
                    result.TotalPages = listResult.TotalPages;
                    result.PageNumber = listResult.PageNumber;
                    result.TotalRecords = listResult.TotalRecords;
                }
                else
                {
                    result.Fail(listResult.Message);
                }
                return result;
            }
            finally
            {
                _mutex.Release();
            }
        }

        public async Task<LogicResultBase> NotifyPeopleForSetlistAsync(int setlistID)
        {
            var result = new LogicResultBase();

            var apiResult = await _api.NotifyPeopleForSetlistAsync(setlistID);
            if (apiResult.Type != ApiResultType.Authenticated)
            {
                result.Fail(apiResult.Message);
            }

            return result;
        }

        public async Task<SetlistResult> AddSetlistSongAsync(int setlistID, SetlistSong song, bool publishUpdateMessage = true)
        {
            // The passed song object is changed in place: its order, ID and section IDs are
            // overwritten before it is stored.
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist != null)
            {
                // Appends at the end: with SongCount 4 the new song gets order 5 and SongCount
                // becomes 5.
                song.Order = modifiedSetlist.SongCount + 1;
                modifiedSetlist.SongCount++;

                // The song ID comes from the edited-setlist store rather than the server.
                // RemoveSetlistSongAsync treats negative song IDs as temporary.
                var newID = await _modifiedSetlistRepository.GetUniqueSetlistSongIDAsync();

                song.ID = newID;

                // Sections get local IDs counting down from -1, so three sections become -1, -2
                // and -3, and all point at the new song ID.
                var sectionNewID = -1;
                foreach (var section in song.Sections)
                {
                    section.SetlistSongID = newID;
                    section.SetlistSongSectionID = sectionNewID--;
                }

                modifiedSetlist.Songs.Add(song);
                modifiedSetlist.Duration += song.Duration;
                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);

                // Callers adding several songs can pass false to stop a message being sent for
                // each song.
                if (publishUpdateMessage)
                {
                    App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist));
                }
            }

            var result = new SetlistResult() { Type = modifiedSetlist == null ? LogicResultType.Failed : LogicResultType.Success, Payload = modifiedSetlist };

            return result;
        }

        public async Task<LogicResultBase> RemoveSetlistSongAsync(int setlistID, int setlistSongID)
        {
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist == null)
                return new LogicResultBase() { Type = LogicResultType.Failed };

            var existingSong = modifiedSetlist.Songs.FirstOrDefault(s => s.ID == setlistSongID);

            if (existingSong != null)
            {
                // Count and duration are reduced by what the removed song added.
                modifiedSetlist.SongCount--;
                modifiedSetlist.Duration -= existingSong.Duration;
                modifiedSetlist.Songs.Remove(existingSong);

                // Renumbers the remaining songs from 1 with no gaps: removing the second of four
                // leaves orders 1, 2 and 3.
                for (var i = 0; i < modifiedSetlist.Songs.Count; i++)
                {
                    modifiedSetlist.Songs[i].Order = i + 1;
                }

                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);

                if (setlistSongID < 0) //remove temporary chart settings
                {
                    await _chartSettingsService.DeleteAsync(setlistSongID);
                }

                App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist));
            }

            // Fails when the song ID is not in the setlist; in that case nothing is saved and no
            // message is sent.
            var result = new LogicResultBase() { Type = existingSong == null ? LogicResultType.Failed : LogicResultType.Success };
            return result;
        }

        public async Task ChangeSetlistSongArrangementAsync(int setlistID, SetlistSong setlistSong)
        {
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist == null)
                return;

            // A missing setlist or song returns silently because this method has no result to
            // report failure.
            var existingSong = modifiedSetlist.Songs.FirstOrDefault(s => s.ID == setlistSong.ID);

            if (existingSong != null)
            {
                existingSong.ArrangementID = setlistSong.ArrangementID;
                existingSong.Arrangement = setlistSong.Arrangement;
                existingSong.ArrangementVersion = setlistSong.ArrangementVersion;
                // The caller's section list is assigned directly, so later changes to it also
                // affect the stored song.
                existingSong.Sections = setlistSong.Sections;

                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
                App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist, true));
            }
        }

        public async Task ChangeSetlistSongKeyAsync(int setlistID, int setlistSongID, int keyID)
        {
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist == null)
                return;

            var existingSong = modifiedSetlist.Songs.FirstOrDefault(s => s.ID == setlistSongID);
            if (existingSong != null)
            {
                existingSong.KeyID = keyID;
                // An unknown key ID leaves KeyID set but Key null.
                var key = _referenceDataService.GetKey(keyID);
                existingSong.Key = key?.Name;
                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
                App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist, true));
            }
        }

        public async Task ChangeSetlistSongLanguageAsync(int setlistID, int setlistSongID, int chartID, string songTitle, int chartVersion, bool ignoreSetlistRebuild = true)
        {
            var modifiedSetlist = await GetModifiedSetlistAsync(setlistID);
            if (modifiedSetlist == null)
                return;

            var existingSong = modifiedSetlist.Songs.FirstOrDefault(s => s.ID == setlistSongID);

            if (existingSong != null)
            {
                existingSong.ChartLanguageID = chartID;
                existingSong.Title = songTitle;
                existingSong.Version = chartVersion;
                await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
                // Defaults to skipping the setlist rebuild; callers pass false when the view must
                // be rebuilt.
                App.Messenger.Send(new SetlistUpdatedMessage(modifiedSetlist, ignoreSetlistRebuild));
            }
        }

        public async Task<LogicResultBase> UpdateSetlistFromApiAsync(int setlistID)
        {
            var result = new LogicResultBase();

            if (await App.Connectivity.HasInternetConnectionAsync())
            {
                // All local copies, including unsent edits and their chart settings, are deleted
                // before the fetch, so the result reflects only the server; a failed fetch leaves
                // no local copy.
                await DeleteLocalSetlistAsync(setlistID);
                var setlistLogicResult = await GetSetlistFromApiAsync(setlistID);
                if (setlistLogicResult.IsSuccess)
                {
                    App.Logger().Trace($"Sending update setlist message for setlist{setlistID}");
                    App.Messenger.Send(new SetlistUpdatedMessage(setlistLogicResult.Payload));
                }
                else
                {
                    result.Fail(setlistLogicResult.Message);
                }
            }
            else
            {
                result.Fail(AppResources.InternetRequiredMessageText);
                return result;
            }
            return result;
        }

        /// <summary>
        /// FetchedFromServer is set on every result, including failures. With overwriteExisting
        /// false, the response is saved only when _setlistRepository has no copy yet; otherwise it
        /// is only parsed.
        /// </summary>
        private async Task<SetlistResult> GetSetlistFromApiAsync(int id, bool overwriteExisting = true)
        {
            var setlistResult = await _api.GetSetlistAsync(id);
            var result = new SetlistResult() { FetchedFromServer = true };
            if (setlistResult.Type == ApiResultType.Authenticated)
            {
                bool saveSetlist = true;

                if (!overwriteExisting)
                {
                    var storedSetlist = await _setlistRepository.GetAsync(id);
                    saveSetlist = storedSetlist == null;
                }

                //save the setlist locally
                if (saveSetlist)
                {
                    result.Payload = await SaveSetlistDTO(setlistResult);
                }
                else
                {
                    result.Payload = Parse(setlistResult);
                }

                // An authenticated NoContent response still produces a payload, but it triggers
                // the not-found message here and a failure below.
                if (setlistResult.ContentState == ApiResultContentState.NoContent)
                {
                    App.Messenger.Send(new SetlistNotFoundMessage(id));
                }

                // The role check runs only on authenticated responses.
                await _accountRefreshService.RefreshOnRoleChangeAsync(setlistResult.UserRole);
            }
            else
            {
                // Only the SetlistNotFound error code sets this flag, which
                // CheckForSetlistUpdatesAsync turns into the cloud-deleted flag.
                result.SetlistNotFound = setlistResult.ErrorCode == ApiErrorCode.SetlistNotFound;
                result.Fail(setlistResult.Message);
            }
            // Any NoContent response fails with the unavailable text. The not-found message is
            // sent here only for unauthenticated responses, so an authenticated one is not
            // announced twice.
            if (setlistResult.ContentState == ApiResultContentState.NoContent)
            {
                if (setlistResult.Type != ApiResultType.Authenticated)
                    App.Messenger.Send(new SetlistNotFoundMessage(id));
                result.Fail(AppResources.SetlistUnavailableText);
            }
            return result;
        }

        /// <summary>
        /// Parses the response and writes it to the server-copy store only, never the edited store.
        /// </summary>
        private async Task<Setlist> SaveSetlistDTO(SetlistResultDTO setlistDTO)
        {
            App.Logger().Debug($"Saving setlist{setlistDTO.ID} DTO to repository");

            var setlist = Parse(setlistDTO);
            await _setlistRepository.SaveAsync(setlist);
            return setlist;
        }

        /// <summary>
        /// Saves to the server-copy store, not the edited store, and broadcasts with the caller's
        /// rebuild and offline-status flags.
        /// </summary>
        public async Task UpdateSetlistAsync(Setlist setlist, bool ignoreSetlistRebuild = false, bool setlistOfflineStatusUpdate = false)
        {
            App.Logger().Debug($"Updating setlist{setlist.ID} to repository");

            await _setlistRepository.SaveAsync(setlist);
            App.Messenger.Send(new SetlistUpdatedMessage(setlist, ignoreSetlistRebuild, setlistOfflineStatusUpdate));
        }

        /// <summary>
        /// Converts an API setlist to the domain model, turning UTC dates and service times into
        /// local time.
        /// </summary>
        private Setlist Parse(SetlistResultDTO setlistDTO)
        {
            App.Logger().Trace("Parsing Setlist[" + setlistDTO.Title + "]");

            var setlist = new Setlist
            {
                ID = setlistDTO.ID,
                IsPinned = setlistDTO.IsPinned,
                Title = setlistDTO.Title,
                SetlistDate = setlistDTO.SetlistDate.ToLocalTime(),
                Version = setlistDTO.Version,
                ChangeNote = setlistDTO.ChangeNote,
                Description = setlistDTO.Description,
                Tag = setlistDTO.Tag,
                SongCount = setlistDTO.SongCount,
                Duration = setlistDTO.Duration,
                Projected = setlistDTO.Projected,
                Streamed = setlistDTO.Streamed,
                Reported = setlistDTO.Reported,
                ServiceTypeID = setlistDTO.ServiceTypeID,
                Times = setlistDTO.Times?.Select(t => new ServiceTime
                {
                    ID = t.ID,
                    StartTime = t.StartTime.ToLocalTime().TimeOfDay,
                    EndTime = t.EndTime.ToLocalTime().TimeOfDay,
                }).ToList() ?? new List<ServiceTime>(),
            };

            foreach (var songDTO in setlistDTO.Songs)
            {
                // Prefers the original key when the DTO has one: an OriginalKeyID of 0 or less
                // falls back to KeyID, and a blank OriginalKey falls back to Key.
                int keyID = songDTO.OriginalKeyID > 0 ? songDTO.OriginalKeyID : songDTO.KeyID;
                string key = string.IsNullOrWhiteSpace(songDTO.OriginalKey) ? songDTO.Key : songDTO.OriginalKey;

                var song = new SetlistSong
                {
                    ID = songDTO.ID,
                    ContentID = songDTO.ContentID,
                    ContentType = songDTO.ContentType.AsChartContentType(),
                    Title = songDTO.ContentType == WelroDexContentType.Pad ? AppResources.PadText : songDTO.Title,
                    Artist = songDTO.ContentType == WelroDexContentType.Click ? AppResources.ClickTrackText : songDTO.Artist,
                    ImageUrlThumb = songDTO.ImageUrlThumb,
                    ImageUrlFull = songDTO.ImageUrlFull,
                    Available = songDTO.Available,
                    Order = songDTO.Order,
                    OriginalKeyID = songDTO.ContentType == WelroDexContentType.Pad ? songDTO.KeyID : keyID,
                    OriginalKey = songDTO.ContentType == WelroDexContentType.Pad ? songDTO.Key : key,
                    KeyID = songDTO.KeyID,
                    Key = songDTO.Key,
                    OriginalLanguageID = songDTO.OriginalLanguageID,
                    Version = songDTO.Version,
                    ChartLanguageID = songDTO.ChartLanguageID,
                    SelectedLanguageID = songDTO.SelectedLanguageID,
                    SelectedLanguageName = songDTO.SelectedLanguageName,
                    Bpm = songDTO.Bpm,
                    ShowPlaceholder = songDTO.ShowPlaceholder,
                    TimeID = songDTO.TimeID,
                    TimeSignature = songDTO.TimeSignature,
                    Duration = songDTO.Duration,
                    ArrangementID = songDTO.ArrangementID,
                    Arrangement = songDTO.Arrangement,
                    ArrangementVersion = songDTO.ArrangementVersion
                };
                // Status is converted through its text form; if TryParse fails, Status keeps its
                // default value.
                if (System.Enum.TryParse(songDTO.Status.ToString(), out SongStatus songStatus))
                    song.Status = songStatus;

                if (songDTO.Sections.Count > 0)
                {
                    foreach (var section in songDTO.Sections)
                    {
                        // Section IDs are copied as they are, and each section is linked to the
                        // song ID from the DTO.
                        var setlistSongSection = new SetlistSongSection
                        {
                            SetlistSongID = song.ID,
                            SetlistSongSectionID = section.SetlistSongSectionID,
                            SongSectionID = section.SongSectionID,
                            SectionID = section.SectionID,
                            Order = section.Order
                        };
                        song.Sections.Add(setlistSongSection);
                    }
                }
                setlist.Songs.Add(song);
            }
            return setlist;
        }

        /// <summary>
        /// Maps each person one to one, in the API's order.
        /// </summary>
        private List<SetlistPerson> Parse(SetlistPeopleResultDTO resultDTO)
        {
            var people = new List<SetlistPerson>();

            foreach (var listDTO in resultDTO.People)
            {
                people.Add(new SetlistPerson
                {
                    ID = listDTO.ID,
                    RoleID = listDTO.RoleID,
                    IsAdmin = listDTO.IsAdmin,
                    IsViewer = listDTO.IsViewer,
                    Name = listDTO.Name,
                    FirstName = listDTO.FirstName,
                    AvatarURL = listDTO.AvatarURL,
                });
            }
            return people;
        }

        /// <summary>
        /// Returns the edited copy, creating it when needed from the stored server copy, or failing
        /// that from GetSetlistAsync, which may call the API. Once created, the server copy is
        /// deleted, so the setlist lives only in the edited store until it is uploaded or
        /// discarded.
        /// </summary>
        private async Task<ModifiedSetlist> GetModifiedSetlistAsync(int setlistID)
        {
            var modifiedSetlist = await _modifiedSetlistRepository.GetAsync(setlistID);

            App.Logger().Trace($"Get modified Setlist: {modifiedSetlist != null}");

            if (modifiedSetlist == null)
            {
                var localSetlist = await _setlistRepository.GetAsync(setlistID);

                App.Logger().Trace($"Create modified setlist from offline copy: {localSetlist != null}");

                if (localSetlist == null)
                {
                    // isDeleted false here means GetSetlistAsync may also run an update check on a
                    // copy it finds.
                    localSetlist = (await GetSetlistAsync(setlistID, false)).Payload;
                    App.Logger().Trace($"Create modified setlist from server copy: {localSetlist != null}");
                }
                if (localSetlist != null)
                {
                    modifiedSetlist = localSetlist.AsModifiedSetlist();
                    await _modifiedSetlistRepository.SaveAsync(modifiedSetlist);
                    // The edited copy is saved before the server copy is deleted, so an
                    // interruption between the two leaves both copies rather than neither.
                    await _setlistRepository.DeleteAsync(setlistID);
                }
                else
                {
                    App.Logger().Warn("Unable to create a modified Setlist: Unable to obtain original copy");
                }
            }

            return modifiedSetlist;
        }

        public async Task<SetlistResult> UploadModifiedSetlistAsync(int setlistID, string saveComment, bool shouldForceUpdateLocal = false)
        {
            var result = new SetlistResult();
            SetlistResultDTO modifiedSetlistResult;

            var modifiedSetlist = await _modifiedSetlistRepository.GetAsync(setlistID);

            if (modifiedSetlist == null)
            {
                result.Fail($"Local modified setlist {setlistID} not found");
                return result;
            }

            // A song with an arrangement but version 0 is sent as version 1; this changes the
            // loaded copy only and is not saved locally.
            foreach (var song in modifiedSetlist.Songs)
            {
                if (song.ArrangementID != 0 && song.ArrangementVersion == 0)
                {
                    song.ArrangementVersion = 1;
                }
            }

            if (modifiedSetlist.IsPinned)
            {
                modifiedSetlistResult = await _api.SaveSetlistAsync(modifiedSetlist.ID, modifiedSetlist.Title, modifiedSetlist.SetlistDate,
                modifiedSetlist.IsPinned, false, false, 0, saveComment, modifiedSetlist.Description, modifiedSetlist.Tag, modifiedSetlist.Songs, Enumerable.Empty<ServiceTime>());
            }
            else
            {
                modifiedSetlistResult = await _api.SaveSetlistAsync(modifiedSetlist.ID, modifiedSetlist.Title, modifiedSetlist.SetlistDate,
                modifiedSetlist.IsPinned, modifiedSetlist.Projected, modifiedSetlist.Streamed, modifiedSetlist.ServiceTypeID, saveComment, modifiedSetlist.Description, modifiedSetlist.Tag, modifiedSetlist.Songs, modifiedSetlist.Times);
            }

            // On failure the edited copy stays, so the upload can be retried.
            if (modifiedSetlistResult.Type != ApiResultType.Authenticated)
            {
                result.Fail(modifiedSetlistResult.Message);
            }
            else
            {
                // Chart settings are kept (false) while both local copies are removed, then the
                // server's answer becomes the new server copy.
                await DeleteLocalSetlistAsync(setlistID, false);
                result.Payload = await SaveSetlistDTO(modifiedSetlistResult);
                // shouldForceUpdateLocal is passed through to listeners unchanged.
                App.Messenger.Send(new SetlistUpdatedMessage(result.Payload, false, false, shouldForceUpdateLocal));
            }

            return result;
        }

        /// <summary>
        /// Chart settings are deleted only when an edited copy exists, one per song ID. The server
        /// copy is deleted in every case.
        /// </summary>
        public async Task DeleteLocalSetlistAsync(int id, bool deleteChartSettings = true)
        {
            var modifiedSetlist = await _modifiedSetlistRepository.GetAsync(id);
            if (modifiedSetlist != null)
            {
                if (deleteChartSettings)
                {
                    foreach (var song in modifiedSetlist.Songs)
                    {
                        await _chartSettingsService.DeleteAsync(song.ID);
                    }
                }
                await _modifiedSetlistRepository.DeleteAsync(id);
            }
            await _setlistRepository.DeleteAsync(id);
        }

        public async Task<ServiceTypeListResult> GetServiceTypeListAsync()
        {
            var result = new ServiceTypeListResult();

            var serviceTypes = new List<ServiceType>();

            // The list is built fresh for each call, so this fetches whenever the device is
            // connected; offline, the result is a success with an empty list.
            if (!serviceTypes.Any() && App.Connectivity.IsConnected)
            {
                App.Logger().Trace("Fetching ServiceType list from API");
                var dtoResult = await _api.GetServiceTypeListAsync();

                if (dtoResult.Type == ApiResultType.Authenticated)
                {
                    foreach (var dto in dtoResult.ServiceTypes)
                    {
                        var serviceType = new ServiceType
                        {
                            ID = dto.ID,
                            Title = dto.Title,
                            Projected = dto.Projected,
                            Streamed = dto.Streamed,
                        };

                        // Each service type gets the times whose ServiceTypeID matches its ID,
                        // converted to local time of day.
                        serviceType.ServiceTimes = dtoResult.ServiceTimes.Where(t => t.ServiceTypeID == dto.ID).Select(t => new ServiceTime
                        {
                            ID = t.ID,
                            StartTime = t.StartTime.ToLocalTime().TimeOfDay,
                            EndTime = t.EndTime.ToLocalTime().TimeOfDay,
                        }).ToList();

                        serviceTypes.Add(serviceType);
                    }
                }
                else
                {
                    result.Fail(dtoResult.Message);
                }
            }

            // A failed fetch still sets an empty list as the payload.
            result.Payload = serviceTypes;
            return result;
        }
    }
}
