/*
 * Unpaged result holding songs in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongsResultDTO : ApiResultDTO
  {
    public SongsResultDTO() {
      Songs = new List<SongDTO>();
    }
    public List<SongDTO> Songs { get; set; }
  }
}
