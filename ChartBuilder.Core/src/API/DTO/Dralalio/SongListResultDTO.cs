/*
 * Paged song list result; Songs is another name for the base Items list, read and written through.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongListResultDTO : PagedItemsResultDTO<SongDTO>
  {
    public SongListResultDTO() { }
    public IList<SongDTO> Songs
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
