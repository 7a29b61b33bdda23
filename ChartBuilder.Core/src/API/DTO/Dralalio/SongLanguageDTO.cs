/*
 * A language a song is available in; JSON "languageID", "language" and "clID" map to ID, Name and
 * ChartLanguageID.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongLanguageDTO
  {
    [JsonProperty("languageID")]
    public int ID { get; set; }
    [JsonProperty("language")]
    public string Name { get; set; }
    [JsonProperty("clID")]
    public int ChartLanguageID { get; set; }
    public int Version { get; set; }
  }
}
