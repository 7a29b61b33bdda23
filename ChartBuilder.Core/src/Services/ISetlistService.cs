using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.Core.Services
{
    public interface ISetlistService
    {
        Task<SetlistLiteResult> CreateSetlistAsync(string title, DateTime date, bool isPinned, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times, string description = null, string tag = null);
        Task<SetlistResult> EditSetlistAsync(int setlistID, string title, DateTime date, bool isPinned, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times);
        Task<SetlistResult> CopySetlistAsync(int setlistID, string title, DateTime date, bool isPinned, string description, string tag, bool projected, bool streamed, int serviceTypeID, IEnumerable<ServiceTime> times);
        Task<SetlistResult> GetDemoSetlistAsync(int siteID);
        Task<LogicResultBase> DeleteSetlistAsync(int setlistID);
        Task<SetlistResult> GetSetlistAsync(int id, bool isDeleted = false, bool autoUpdate = true, int? version = null);
        Task CheckForSetlistUpdatesAsync(Setlist localSetlist);
        Task<SetlistListResult> GetOfflineSetlistsAsync(DateTime startDate, DateTime endDate);
        Task<SetlistListResult> FetchSetlistsAsync(DateTime startDate, DateTime endDate, int? languageID = null, string search = "");
        Task<LogicResultBase> ReorderSetlistAsync(int setlistID, List<SetlistSong> reorderedSongs);
        Task<LogicResultBase> UpdateSetlistPeopleAsync(int setlistID, List<int> userIDs);
        Task<PagedListResult<SetlistPerson>> GetPeopleForSetlistAsync(int setlistID, int pageNumber, string searchString = "");
        Task<LogicResultBase> NotifyPeopleForSetlistAsync(int setlistID);
        Task<SetlistResult> AddSetlistSongAsync(int setlistID, SetlistSong song, bool publishUpdateMessage = true);
        Task<LogicResultBase> RemoveSetlistSongAsync(int setlistID, int setlistSongID);
        Task ChangeSetlistSongArrangementAsync(int setlistID, SetlistSong setlistSong);
        Task ChangeSetlistSongKeyAsync(int setlistID, int setlistSongID, int keyID);
        Task ChangeSetlistSongLanguageAsync(int setlistID, int setlistSongID, int chartID, string songTitle, int chartVersion, bool ignoreSetlistRebuild = true);
        Task<LogicResultBase> UpdateSetlistFromApiAsync(int setlistID);
        Task UpdateSetlistAsync(Setlist setlist, bool ignoreSetlistRebuild = false, bool setlistOfflineStatusUpdate = false);
        Task<SetlistResult> UploadModifiedSetlistAsync(int setlistID, string saveComment, bool shouldForceUpdateLocal = false);
        Task DeleteLocalSetlistAsync(int id, bool deleteChartSettings = true);
        Task<ServiceTypeListResult> GetServiceTypeListAsync();
    }
}
