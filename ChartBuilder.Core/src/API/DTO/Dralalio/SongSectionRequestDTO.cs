/*
 * Immutable request carrying the ID of the song whose sections are wanted.
 */
using Newtonsoft.Json;


namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongSectionRequestDTO
  {
    public SongSectionRequestDTO(int songID)
    {
      SongID = songID;
    }

    public int SongID { get; }
  }
}
