/*
 * Reports a section added to or removed from the rehearsal mix at an index, as WasSectionAdded
 * says. The setlist section ID and the index stay settable after construction.
 */
namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixSectionUpdateMessage
    {
        public RehearsalMixSectionUpdateMessage(int songSectionID, int setlistSongSectionID, int index, bool wasSectionAdded)
        {
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
            WasSectionAdded = wasSectionAdded;
            Index = index;
        }
        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; set; }
        public bool WasSectionAdded { get; }
        public int Index { get; set; }
    }
}
