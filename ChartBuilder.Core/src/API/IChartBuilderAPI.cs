/*
 * Declares the main asynchronous client calls, grouped into setlists, sign-in and organization
 * choice, and shared services. The shared services cover key, capo and service-type lookups, help,
 * chart and account requests, and the people on a setlist. Most calls return a task of a result
 * DTO, while LogoutAsync and DownloadFileAsync return a bare Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Utility;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.API.DTO.Arrangements;

namespace ChartBuilder.Core.API
{
    public interface IChartBuilderAPI
    {
        //Setlist
        Task<CreateResultDTO> CreateSetlistAsync(string title, DateTime date, string description, string tag,
            bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times, bool isPinned = false);
        /// <summary>
        /// Takes the source setlistID plus every field of the copy, with isPinned required here,
        /// whereas CreateSetlistAsync makes it optional.
        /// </summary>
        Task<SetlistResultDTO> CopySetlistAsync(int setlistID, string title, DateTime date, bool isPinned,
            string description, string tag, bool projected, bool streamed, int serviceTypeID,
            IEnumerable<ServiceTime> times);
        Task<SetlistResultDTO> FetchDemoSetlistAsync(int siteID);
        Task<ApiResultDTO> DeleteSetlistAsync(int id);
        Task<SetlistResultDTO> GetSetlistAsync(int id);
        /// <summary>
        /// languageID and search are both optional, so a caller can ask by date range alone.
        /// </summary>
        Task<SetlistListResultDTO> GetSetlistListAsync(DateTime startDate, DateTime endDate, int? languageID = null, string search="");

        // Authentication
        Task<AuthenticationResultDTO> AuthenticateAsync(string username, string password, string deviceIdentifier);
        /// <summary>
        /// Returns the same result type as AuthenticateAsync, so choosing or creating an
        /// organization gives a result in the same shape as signing in.
        /// </summary>
        Task<AuthenticationResultDTO> SelectOrganizationAsync(int organizationID);
        Task<AuthenticationResultDTO> CreateNewOrganizationAsync();

        // Shared
        Task<KeyListResultDTO> GetKeyListAsync();
        Task<CapoListResultDTO> GetCapoListAsync();
        /// <summary>
        /// sessionLog is optional and defaults to null.
        /// </summary>
        Task<ApiResultDTO> SendHelpAsync(string emailAddress, string helpRequest, string sessionLog = null);
        Task<AuthenticationResultDTO> RegisterAccountAsync(string firstName, string lastName, string email, string username, string password, string organization,
                    string deviceIdentifier, bool isIndividual, Platform platform);
        Task<ApiResultDTO> RequestChartAsync(int songID);
        Task<ApiResultDTO> RequestNewSongChartAsync(string title, string artist, string album);
        Task<PurchasedChartListResultDTO> GetPurchasedChartListAsync();
        Task<ApiResultDTO> UpdateSetlistPeopleAsync(int setlistID, List<int> userIDs);
        Task<ApiResultDTO> NotifyPeopleForSetlistAsync(int setlistID);
        /// <summary>
        /// People are requested one page at a time by pageNumber and narrowed by searchString.
        /// </summary>
        Task<SetlistPeopleResultDTO> GetPeopleForSetlistAsync(int setlistID, int pageNumber, string searchString);
        /// <summary>
        /// Sends the whole setlist state in one call, including its songs, service times and a
        /// saveComment.
        /// </summary>
        Task<SetlistResultDTO> SaveSetlistAsync(int setlistID, string title, DateTime date, bool isPinned, bool projected,
            bool streamed, int serviceTypeID, string saveComment, string description, string tag,
            List<SetlistSong> setlistSongs, IEnumerable<ServiceTime> times);
        Task<ServiceTypeListResultDTO> GetServiceTypeListAsync();
        Task LogoutAsync();
        /// <summary>
        /// progressUpdateFrequency defaults to 33 and progress to null, and progress is reported as
        /// double values through the optional IProgress.
        /// </summary>
        Task DownloadFileAsync(string resource, string destination,
            int progressUpdateFrequency = 33, IProgress<double> progress = null);
    }
}
