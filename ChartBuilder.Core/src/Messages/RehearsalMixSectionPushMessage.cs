/*
 * Pushes one section to the rehearsal mix by song section ID and setlist song section ID. It also
 * carries the section's current looping state and whether the loop should be toggled.
 */
namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixSectionPushMessage
    {
        public RehearsalMixSectionPushMessage(int songSectionID, int setlistSongSectionID, bool isLooping, bool toggleLoopSection)
        {
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
            IsLooping = isLooping;
            ToggleLoopSection = toggleLoopSection;
        }

        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; }
        public bool IsLooping { get; }
        public bool ToggleLoopSection { get; }
    }
}
