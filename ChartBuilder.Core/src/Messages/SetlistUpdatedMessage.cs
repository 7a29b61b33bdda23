/*
 * Publishes an updated setlist with three flags, each false by default: skip rebuilding the
 * setlist, treat the change as an offline-status update, or force a local update. All three flags
 * stay settable after construction.
 */
namespace ChartBuilder.Core.Messages
{
    using Domain;

    public class SetlistUpdatedMessage
    {
        public SetlistUpdatedMessage(Setlist setlist, bool ignoreSetlistRebuild = false, bool setlistOfflineStatusUpdate = false, bool shouldForceUpdateLocal = false)
        {
            Setlist = setlist;
            IgnoreSetlistRebuild = ignoreSetlistRebuild;
            SetlistOfflineStatusUpdate = setlistOfflineStatusUpdate;
            ShouldForceUpdateLocal = shouldForceUpdateLocal;
        }

        public Setlist Setlist { get; }
        public bool IgnoreSetlistRebuild { get; set; }
        public bool SetlistOfflineStatusUpdate { get; set; }
        public bool ShouldForceUpdateLocal { get; set; }
    }
}
