/*
 * Turns each app-level action (sign-in, organization changes, setlist create/copy/save/delete,
 * people, help and chart requests, file downloads) into a request DTO and posts it through the
 * injected IApiProcessor, returning the typed result DTO. Local dates and service times are
 * converted to UTC before sending. Most calls log a trace line after the response arrives. Logout
 * differs: it swallows failures and sends a ReauthenticateMessage through App.Messenger instead of
 * returning a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.API
{
    public class ChartBuilderAPI : IChartBuilderAPI
    {
        /// <summary>
        /// Every request in this class goes through this processor; the class keeps no other state,
        /// so one instance can serve concurrent calls as far as the processor allows.
        /// </summary>
        private readonly IApiProcessor _apiProcessor;

        public ChartBuilderAPI(IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
        }

        public async Task<AuthenticationResultDTO> AuthenticateAsync(string username, string password, string deviceIdentifier)
        {
            // The platform comes from App.Platform here, while RegisterAccountAsync takes it as a
            // parameter; credentials travel in the authorization object rather than in a request
            // body, which is passed as null.
            var authorization = new BasicAccountAuthorization
            {
                Username = username,
                Password = password,
                DeviceIdentifier = deviceIdentifier,
                Platform = App.Platform.DevicePlatform
            };

            // This overload takes the authorization object as its third argument, unlike the bool
            // taken by most other calls.
            return await _apiProcessor.PostAsync<AuthenticationResultDTO, object>(ApiResourceString.Authenticate, null, authorization);
        }

        public async Task<AuthenticationResultDTO> SelectOrganizationAsync(int organizationID)
        {
            var request = new OrganizationSelectionRequestDTO
            {
                CustomerID = organizationID
            };

            // The trailing true is the argument named useAuthToken in SendHelpAsync, so this call
            // is made with the current session's token.
            return await _apiProcessor.PostAsync<AuthenticationResultDTO, OrganizationSelectionRequestDTO>(ApiResourceString.OrganizationChange, request, true);
        }

        public async Task<AuthenticationResultDTO> CreateNewOrganizationAsync()
        {
            return await _apiProcessor.PostAsync<AuthenticationResultDTO, object>(ApiResourceString.Promote, null, true);
        }

        public async Task LogoutAsync()
        {
            try
            {
                // A null result would throw on the Type check and land in the catch, which also
                // triggers reauthentication.
                var result = await _apiProcessor.PostAsync<ApiResultDTO, object>(ApiResourceString.Logout, null, true);

                // Any outcome other than Authenticated, including a successful logout that reports
                // a different type, asks the app to reauthenticate.
                if (result.Type != ApiResultType.Authenticated)
                {
                    App.Messenger.Send(new ReauthenticateMessage());
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers always see logout complete
                // and must rely on the message to react.
                App.Logger().Error(ex, "Exception occurred when logging out");
                App.Messenger.Send(new ReauthenticateMessage());
            }
        }

        public async Task<KeyListResultDTO> GetKeyListAsync()
        {
            // No bool is passed here, so this request uses whatever default the processor applies
            // for the token.
            var result = await _apiProcessor.PostAsync<KeyListResultDTO, object>(ApiResourceString.KeyList, null);
            // Keys is read without a Type check, unlike the capo list below.
            App.Logger().Trace($"Fetched {result.Keys.Count} keys from API");

            return result;
        }

        public async Task<CapoListResultDTO> GetCapoListAsync()
        {
            var result = await _apiProcessor.PostAsync<CapoListResultDTO, object>(ApiResourceString.CapoList, null);

            // Only an authenticated result is logged, and CapoList?.Count tolerates a missing
            // list, which prints as an empty count.
            if (result.Type == ApiResultType.Authenticated)
            {
                App.Logger().Trace($"Fetched {result.CapoList?.Count} capos from API");
            }

            return result;
        }

        public async Task<SetlistListResultDTO> GetSetlistListAsync(DateTime startDate, DateTime endDate, int? languageID, string search = "")
        {
            // ToUniversalTime treats a DateTime of Unspecified kind as local time, so callers
            // should pass local or UTC values, not pre-shifted ones.
            var request = new SetlistListRequestDTO(startDate.ToUniversalTime(), endDate.ToUniversalTime())
            {
                Search = search,
                LanguageID = languageID
            };

            var result = await _apiProcessor.PostAsync<SetlistListResultDTO, SetlistListRequestDTO>(ApiResourceString.SetlistList, request, true);
            App.Logger().Trace($"Fetched {result.Setlists.Count} setlists from API");

            return result;
        }

        public async Task<CreateResultDTO> CreateSetlistAsync(string title, DateTime date, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times, bool isPinned = false)
        {
            // The times argument must not be null: Select on a null sequence throws before any
            // request is made.
            var request = new SetlistCreateRequestDTO(date.ToUniversalTime(), title)
            {
                Tag = tag,
                Description = description,
                IsPinned = isPinned,
                Projected = projected,
                Streamed = streamed,
                ServiceTypeID = serviceTypeID,
                Times = times.Select(t => new ServiceTimeDTO
                {
                    StartTime = (date.Date + t.StartTime).ToUniversalTime(),
                    EndTime = (date.Date + t.EndTime).ToUniversalTime()
                }).ToArray()
            };

            var result = await _apiProcessor.PostAsync<CreateResultDTO, SetlistCreateRequestDTO>(ApiResourceString.SetlistCreate, request, true);
            App.Logger().Trace($"Created new setlist [{title}] via the API");

            return result;
        }

        public async Task<SetlistResultDTO> CopySetlistAsync(int setlistID, string title, DateTime date, bool isPinned, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times)
        {
            // Unlike creation, the copy request takes pinned, projected, streamed and service type
            // through its constructor; only tag, description and times are set afterwards.
            var request = new SetlistCopyRequestDTO(setlistID, title, date.ToUniversalTime(), isPinned, projected, streamed, serviceTypeID)
            {
                Tag = tag,
                Description = description,
                Times = times.Select(t => new ServiceTimeDTO
                {
                    StartTime = (date.Date + t.StartTime).ToUniversalTime(),
                    EndTime = (date.Date + t.EndTime).ToUniversalTime()
                }).ToArray()
            };

            var result = await _apiProcessor.PostAsync<SetlistResultDTO, SetlistCopyRequestDTO>(ApiResourceString.SetlistCopy, request, true);
            App.Logger().Trace($"Copied setlist [{title}] via the API");

            return result;
        }

        public async Task<SetlistResultDTO> FetchDemoSetlistAsync(int siteID)
        {
            var request = new SetlistDemoRequestDTO(siteID);
            var result = await _apiProcessor.PostAsync<SetlistResultDTO, SetlistDemoRequestDTO>(ApiResourceString.SetlistDemo, request, true);
            App.Logger().Trace($"Fetched setlist demo for site [{siteID}] via the API");

            return result;
        }

        public async Task<ApiResultDTO> DeleteSetlistAsync(int id)
        {
            // The same id-only request type is reused for delete, fetch and notify calls; only the
            // resource string differs.
            var request = new SetlistRequestDTO(id);

            var result = await _apiProcessor.PostAsync<ApiResultDTO, SetlistRequestDTO>(ApiResourceString.SetlistDelete, request, true);
            App.Logger().Trace($"Deleted setlist [{id}] via the API");

            return result;
        }

        public async Task<SetlistResultDTO> GetSetlistAsync(int id)
        {
            var request = new SetlistRequestDTO(id);
            var result = await _apiProcessor.PostAsync<SetlistResultDTO, SetlistRequestDTO>(ApiResourceString.Setlist, request, true);
            App.Logger().Trace($"Received Setlist [{id}] from API");

            return result;
        }

        public async Task<ServiceTypeListResultDTO> GetServiceTypeListAsync()
        {
            var result = await _apiProcessor.PostAsync<ServiceTypeListResultDTO, object>(ApiResourceString.ServiceTypeList, null, true);
            App.Logger().Trace($"Fetched {result.ServiceTypes.Count} service types from API");

            return result;
        }

        public async Task<PurchasedChartListResultDTO> GetPurchasedChartListAsync()
        {
            var result = await _apiProcessor.PostAsync<PurchasedChartListResultDTO, object>(ApiResourceString.PurchasedChartList, null, true);
            App.Logger().Trace($"Fetched {result.Charts.Count} purchased charts from API");

            return result;
        }

        public async Task<ApiResultDTO> SendHelpAsync(string emailAddress, string helpRequest, string sessionLog = null)
        {
            if (!string.IsNullOrEmpty(sessionLog))
            {
                // The session log is appended under an Errors heading; a null or empty log leaves
                // the help text unchanged.
                helpRequest += "\nErrors:\n" + sessionLog;
            }

            var request = new HelpRequestDTO
            {
                Email = emailAddress,
                Sos = helpRequest
            };

            // The auth token is sent only when no email address is given, so a signed-in user can
            // ask for help without typing an email, while an anonymous user supplies one instead.
            var result = await _apiProcessor.PostAsync<ApiResultDTO, HelpRequestDTO>(ApiResourceString.Sos, request, useAuthToken: string.IsNullOrWhiteSpace(emailAddress));
            App.Logger().Trace("Sent help to the API");

            return result;
        }

        public async Task<AuthenticationResultDTO> RegisterAccountAsync(string firstName, string lastName, string email, string username, string password, string organization, string deviceIdentifier, bool isIndividual, Platform platform)
        {
            var request = new RegistrationRequestDTO
            {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                Organization = organization,
                IsIndividual = isIndividual
            };

            var authorization = new BasicAccountAuthorization
            {
                Username = username,
                Password = password,
                DeviceIdentifier = deviceIdentifier,
                Platform = platform
            };

            // Registration posts the profile as the body and the new credentials as the
            // authorization object, so the result is an authentication result the app can sign in
            // with.
            var result = await _apiProcessor.PostAsync<AuthenticationResultDTO, RegistrationRequestDTO>(ApiResourceString.Register, request, authorization);
            App.Logger().Trace("Sent registration to the API");

            return result;
        }

        public async Task<ApiResultDTO> RequestChartAsync(int songID)
        {
            var request = new RequestChartRequestDTO(songID);
            var result = await _apiProcessor.PostAsync<ApiResultDTO, RequestChartRequestDTO>(ApiResourceString.RequestChart, request, true);
            App.Logger().Trace($"Sent chart request to the API for songID {songID}");

            return result;
        }

        public async Task<ApiResultDTO> RequestNewSongChartAsync(string title, string artist, string album)
        {
            var request = new RequestNewSongChartRequestDTO(title, artist, album);
            var result = await _apiProcessor.PostAsync<ApiResultDTO, RequestNewSongChartRequestDTO>(ApiResourceString.RequestNewSongChart, request, true);
            App.Logger().Trace($"Sent chart request to the API for new song: {title} by {artist}");

            return result;
        }

        public async Task<ApiResultDTO> UpdateSetlistPeopleAsync(int setlistID, List<int> userIDs)
        {
            // The whole list of user IDs is sent in one request for the given setlist.
            var request = new UpdateSetlistPeopleRequestDTO(setlistID, userIDs);
            var result = await _apiProcessor.PostAsync<ApiResultDTO, UpdateSetlistPeopleRequestDTO>(ApiResourceString.UpdateSetlistPeople, request, true);
            App.Logger().Trace($"Sent update people for setlist request to the API for setlist: {setlistID}, user: {userIDs}");

            return result;
        }

        public async Task<ApiResultDTO> NotifyPeopleForSetlistAsync(int setlistID)
        {
            var request = new SetlistRequestDTO(setlistID);
            var result = await _apiProcessor.PostAsync<ApiResultDTO, SetlistRequestDTO>(ApiResourceString.NotifyPeople, request, true);
            App.Logger().Trace($"Sent notify people request to the API for setlist: {setlistID}");

            return result;
        }

        public async Task<SetlistPeopleResultDTO> GetPeopleForSetlistAsync(int setlistID, int pageNumber, string searchString)
        {
            // Page size is fixed at 25; pageNumber is passed through unchanged, so its base
            // depends on the server.
            SetlistPeopleRequestDTO request = new SetlistPeopleRequestDTO(setlistID, pageNumber, 25, searchString);
            // The type argument is SetlistRequestDTO while the object is a
            // SetlistPeopleRequestDTO, which compiles only because the latter is assignable to the
            // former.
            var result = await _apiProcessor.PostAsync<SetlistPeopleResultDTO, SetlistRequestDTO>(ApiResourceString.SetlistPeople, request, true);

            if (result.Type == ApiResultType.Authenticated)
            {
                // Paging figures are logged only for authenticated results, since other result
                // types may not carry People.
                App.Logger().Trace($"Fetched {result.People.Count} records of a possible {result.TotalRecords}. Current page {result.PageNumber} of {result.TotalPages}.");
            }

            return result;
        }

        public async Task<SetlistResultDTO> SaveSetlistAsync(int setlistID, string title, DateTime date, bool isPinned, bool projected,
            bool streamed, int serviceTypeID, string saveComment, string description, string tag, List<SetlistSong> setlistSongs, IEnumerable<ServiceTime> times)
        {
            // This projection is lazy and is enumerated once, by ToArray in the request
            // constructor; content type is mapped through AsWelroDexContentType.
            var setlistSongsToSave = setlistSongs.Select(s => new SaveSetlistSongDTO(s.ID, s.ContentType.AsWelroDexContentType(), s.ContentID, s.KeyID, s.TimeID, s.Bpm, s.ChartLanguageID, s.Order, s.ArrangementID, s.ArrangementVersion));
            List<SetlistSongSectionDTO> setlistSongSectionsToSave = new List<SetlistSongSectionDTO>();

            foreach (var setlistSong in setlistSongs)
            {
                // Section order is the 1-based position in each song's Sections list and restarts
                // per song: a song with three sections sends orders 1, 2 and 3, each tagged with
                // that song's ID.
                for (int i = 0; i < setlistSong.Sections.Count; i++)
                {
                    var section = setlistSong.Sections[i];

                    setlistSongSectionsToSave.Add(new SetlistSongSectionDTO(
                       setlistSong.ID,
                       section.SetlistSongSectionID,
                       section.SongSectionID,
                       section.SectionID,
                       i + 1));
                }
            }

            SaveSetlistRequestDTO request = new SaveSetlistRequestDTO(setlistID, title, date.ToUniversalTime(), isPinned, projected, streamed,
                serviceTypeID, saveComment, setlistSongsToSave.ToArray(), setlistSongSectionsToSave)
            {
                Tag = tag,
                Description = description,
                Times = times?.Select(t => new ServiceTimeDTO
                {
                    StartTime = (date.Date + t.StartTime).ToUniversalTime(),
                    EndTime = (date.Date + t.EndTime).ToUniversalTime()
                }).ToArray()
            };

            var result = await _apiProcessor.PostAsync<SetlistResultDTO, SaveSetlistRequestDTO>(ApiResourceString.SetlistSave, request, true);
            App.Logger().Trace($"Sent save modified setlist request to the API for setlist: {setlistID}");

            return result;
        }

        public Task DownloadFileAsync(string resource, string destination, int progressUpdateFrequency, IProgress<double> progress)
        {
            // The task is returned directly without awaiting, so progress reporting and any
            // failure come straight from the processor to the caller.
            return _apiProcessor.DownloadFileAsync(resource, destination, progressUpdateFrequency, progress);
        }
    }
}
