/*
 * Result holding arrangement list rows; Arrangements starts as an empty list, not null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementListResultDTO : ApiResultDTO
  {
    public ICollection<ArrangementListItemDTO> Arrangements { get; set; } = new List<ArrangementListItemDTO>();
  }
}
