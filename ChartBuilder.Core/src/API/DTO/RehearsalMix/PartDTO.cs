/*
 * One rehearsal mix part, with an ID, AnyKey flag and title.
 */
namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PartDTO
    {
        public PartDTO()
        {
        }

        public int PartID { get; set; }
        public bool AnyKey { get; set; }
        public string Title { get; set; }
    }
}
