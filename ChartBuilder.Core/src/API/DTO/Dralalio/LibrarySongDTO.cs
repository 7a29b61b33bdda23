/*
 * One song entry from a library listing, as read from JSON by Newtonsoft.Json. Several properties
 * take other JSON names: contentID becomes ID; song, artist and album fill the name fields; keyID
 * and key fill the original key; chartAvailable becomes HasChartAvailable; and placeHolder becomes
 * ShowPlaceholder. The remaining properties bind to JSON members with their own names.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class LibrarySongDTO
  {
    public LibrarySongDTO() { }

    [JsonProperty("contentID")]
    public int ID { get; set; }
    public int ChartLanguageID { get; set; }
    public int OriginalLanguageID { get; set; }
    public WelroDexContentType ContentType { get; set; }
    [JsonProperty("song")]
    public string Name { get; set; }
    public int ArtistID { get; set; }
    [JsonProperty("artist")]
    public string ArtistName { get; set; }
    public int AlbumID { get; set; }
    [JsonProperty("album")]
    public string AlbumName { get; set; }
    [JsonProperty("keyID")]
    public int OriginalKeyID { get; set; }
    [JsonProperty("key")]
    public string OriginalKey { get; set; }
    [JsonProperty("chartAvailable")]
    public bool HasChartAvailable { get; set; }
    public int Status { get; set; }
    [JsonProperty("placeHolder")]
    public bool ShowPlaceholder { get; set; }
    public bool Purchased { get; set; }
    public string TimeSignature { get; set; }
    public decimal Bpm { get; set; }
    public string ImageUrlThumb { get; set; }
    public string ImageUrlFull { get; set; }
    public double Duration { get; set; }
  }
}
