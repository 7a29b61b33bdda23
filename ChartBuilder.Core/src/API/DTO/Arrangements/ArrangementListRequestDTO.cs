/*
 * Immutable request naming the library whose arrangements should be listed.
 */
namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementListRequestDTO
  {
    public ArrangementListRequestDTO(int libraryID)
    {
      LibraryID = libraryID;
    }

    public int LibraryID { get; }
  }
}
