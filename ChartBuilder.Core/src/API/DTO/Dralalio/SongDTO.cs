/*
 * A song as carried in song list results, read from JSON by Newtonsoft.Json. The constructor gives
 * Languages an empty list, so a song with no languages reads as empty rather than null. The two
 * Obsolete image properties still map "image" and "image2x", while ImageUrlThumb and ImageUrlFull
 * are named as their replacements, and both pairs are kept.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class SongDTO : ISubcategoryDTO
  {
    public SongDTO()
    {
      Languages = new List<SongLanguageDTO>();
    }
    [JsonProperty("songID")]
    public int ID { get; set; }
    [JsonProperty("song")]
    public string Name { get; set; }
    public int ArtistID { get; set; }
    [JsonProperty("artist")]
    public string ArtistName { get; set; }
    public int AlbumID { get; set; }
    [JsonProperty("album")]
    public string AlbumName { get; set; }
    /// <summary>
    /// Unlike LibrarySongDTO, these key fields carry no JSON names, so they bind to JSON members
    /// matching their own names.
    /// </summary>
    public int OriginalKeyID { get; set; }
    public string OriginalKey { get; set; }
    [JsonProperty("image")]
    [System.Obsolete("this is replaced by ImageUrlThumb")]
    public string ImageUrl { get; set; }
    [JsonProperty("image2x")]
    [System.Obsolete("this is replaced by ImageUrlFull")]
    public string Image2xUrl { get; set; }
    public List<SongLanguageDTO> Languages { get; set; }
    [JsonProperty("chartAvailable")]
    public bool HasChartAvailable { get; set; }
    public int Status { get; set; }
    public int TimeID { get; set; }
    public string TimeSignature { get; set; }
    public decimal Bpm { get; set; }
    public string ImageUrlThumb { get; set; }
    public string ImageUrlFull { get; set; }
    public double Duration { get; set; }
    [JsonProperty("placeHolder")]
    public bool ShowPlaceholder { get; set; }
  }
}
