/*
 * Request to change an existing arrangement: it carries the same library, title and sections as a
 * create request, plus the read-only ID of the arrangement to update.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementUpdateRequestDTO : ArrangementCreateRequestDTO
  {
    public ArrangementUpdateRequestDTO(int arrangementID, int libraryID, string title, IEnumerable<SaveArrangementSectionDTO> sections) : base(libraryID, title, sections)
    {
      ArrangementID = arrangementID;
    }

    public int ArrangementID { get; }
  }
}
