/*
 * Requests opening a setlist by ID and version, with an optional title, a preselected setlist song
 * and display flags. By default playback sync, the overview and the demo setlist are off and
 * auto-update is on.
 */
namespace ChartBuilder.Core.Messages
{
    using Validation;

    public class SetlistOpenRequestMessage
    {
        public SetlistOpenRequestMessage(int setlistID, int version, string title = null, int setlistSongID = 0, bool syncWithPlayback = false, bool showOverview = false, bool showDemoSetlist = false, bool autoUpdateSetlist = true)
        {
            // A demo setlist may use ID 0. Any other request with setlistID 0 fails the
            // Requires.Argument check before any property is set, so an invalid message is never
            // built.
            if (!showDemoSetlist)
            {
                Requires.Argument(setlistID != 0, "setlistID", "setlistID must have a valid ID value");
            }

            SetlistID = setlistID;
            Version = version;
            Title = title;
            SelectedSetlistSongID = setlistSongID;
            SyncWithPlayback = syncWithPlayback;
            ShowDemoSetlist = showDemoSetlist;
            ShowOverview = showOverview;
            AutoUpdateSetlist = autoUpdateSetlist;
        }

        public int SetlistID { get; }
        public int Version { get; }
        public string Title { get; }
        public int SelectedSetlistSongID { get; }
        public bool SyncWithPlayback { get; }
        public bool ShowDemoSetlist { get; }
        public bool ShowOverview { get; }
        public bool AutoUpdateSetlist { get; }
    }
}
