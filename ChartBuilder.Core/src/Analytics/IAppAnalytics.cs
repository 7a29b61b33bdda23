/*
 * Enumerations naming analytics sources and actions, such as where a song was added to a setlist,
 * setlist actions, authentication steps, chart preview and browse origins, help outcomes,
 * subscription page entry points and setlist date filters. The IAppAnalytics contract records
 * events by name with optional string properties and can be switched on or off asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Analytics
{
    public enum AddSongToSetlistSource
    {
        Songs,
        ChartPreview,
        TopSongs,
        Albums,
        Artists,
        Genres,
        Themes,
        Library,
        Cloud
    }

    public enum AnalyticsSetlistAction
    {
        AddSongs,
        OpenSetlistOnSongTap,
        OpenSetlistOnViewSetlistTap,
        CreateFromSetlistList,
        CreateFromAddSongToSetlist,
        RenameOrChangeDate,
        ReOrder,
        Delete,
        ManageViewers,
        NotifyTeam,
        SetlistNote,
        TogglePinnedSetlist,
        SaveSetlistToCloud,
        SaveAsNewSetlist
    }

    public enum AuthenticationAction
    {
        Login,
        Logout,
        SelectOrganization,
        SwitchOrganizations,
        Register,
        CreateOrganization
    }

    /// <summary>
    /// Starts with NotSet, so a default-initialised value means no source was recorded.
    /// </summary>
    public enum ChartPreviewSource
    {
        NotSet,
        Songs,
        TopSongs,
        Albums,
        Artists,
        Genres,
        Themes,
        Library,
        Cloud
    }

    public enum HelpAndSupportAction
    {
        Cancelled,
        Submitted
    }

    public enum OpenSubscriptionPageEventSource
    {
        Unknown,
        AccountMenu,
        DralalioChartDownloadAttempt
    }

    public enum SetlistFilterOption
    {
        Upcoming,
        Past3Months,
        Past6Months,
        Past12Months,
        AllPast
    }

    public enum SongsBrowseSource
    {
        NotSet,
        Songs,
        Albums,
        Artists,
        Genres,
        Themes,
        Library,
        Cloud,
        SetlistBuilder
    }
}

namespace ChartBuilder.Core.Interfaces
{
    public interface IAppAnalytics
    {
        /// <summary>
        /// properties defaults to null, so an event may be tracked with its name alone.
        /// </summary>
        void TrackEvent(string eventName, Dictionary<string, string> properties = null);
        /// <summary>
        /// Shorthand for tracking an event with exactly one property name and value.
        /// </summary>
        void TrackEventWithProperty(string eventName, string property, string propertyValue);
        Task<bool> IsEnabledAsync();
        Task SetEnabledAsync(bool isEnabled);
    }
}
