/*
 * One section of an arrangement, with its position in Order and three related IDs.
 */
namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementSectionDTO
  {
    public int Order { get; set; }
    public int SongSectionID { get; set; }
    public int ArrangementSectionID { get; set; }
    public int SectionID { get; set; }
  }
}
