/*
 * Settable record tying a setlist song section to a song section at a given order.
 */
namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class ArrangementSection
    {
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int Order { get; set; }
    }
}
