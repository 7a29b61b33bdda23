/*
 * Paged theme list result; Themes reads and writes the base Items list, so both names share one
 * list.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class ThemeListResultDTO : PagedItemsResultDTO<ThemeDTO>
  {
    public ThemeListResultDTO() { }
    public IList<ThemeDTO> Themes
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
