/*
 * One section slot in an arrangement, linking a setlist song section and a song section to an
 * Order.
 */
namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class ArrangementSectionDTO
    {
        public ArrangementSectionDTO()
        {
        }

        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int Order { get; set; }
    }
}
