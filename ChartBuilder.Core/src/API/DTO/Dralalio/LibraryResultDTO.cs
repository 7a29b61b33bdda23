/*
 * Paged library song result whose Songs property reads and writes the base Items list directly, so
 * both names refer to one list.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class LibraryResultDTO : PagedItemsResultDTO<LibrarySongDTO>
  {
    public LibraryResultDTO() { }
    public IList<LibrarySongDTO> Songs
    {
      get
      {
        return Items;
      }
      set
      {
        Items = value;
      }
    }
  }
}
