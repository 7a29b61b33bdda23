/*
 * Requests activation of one song section, named by both its song section ID and setlist song
 * section ID. ShouldLoop defaults to null, so receivers can tell an unset looping choice from an
 * explicit false; the other two flags default to false.
 */
namespace ChartBuilder.Core.Messages
{
    public class ActivateSongSectionRequestMessage
    {
        public ActivateSongSectionRequestMessage(int songSectionID, int setlistSongSectionID, bool? shouldLoop = null, bool highlightSection = false, bool ignoreMDNotes = false)
        {
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
            ShouldLoop = shouldLoop;
            HighlightSection = highlightSection;
            ShowParentSection = ignoreMDNotes;
        }

        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; }
        public bool? ShouldLoop { get; }
        public bool HighlightSection { get; }
        public bool ShowParentSection { get; }
    }
}
