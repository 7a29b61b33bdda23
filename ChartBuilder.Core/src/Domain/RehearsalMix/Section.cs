/*
 * Timed section of a song's audio with light and dark colors; AsAudioSection pairs its start
 * timestamp with an end time and setlist section ID given by the caller.
 */
namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class Section
    {
        public int TypeID { get; set; }
        public int SectionID { get; set; }
        public long MillisecondTimeStamp { get; set; }
        public string ColorLight { get; set; }
        public string ColorDark { get; set; }

        public AudioSection AsAudioSection(long endMillis, int setlistSongSectionID)
        {
            return new AudioSection(MillisecondTimeStamp, endMillis, SectionID, setlistSongSectionID, ColorLight, ColorDark);
        }
    }
}
