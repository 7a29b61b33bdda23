/*
 * A theme as read from JSON, with "ThemeID" and "Theme" mapped to ID and Name. The older "Image"
 * and "Image2x" fields stay readable but are Obsolete in favour of ImageUrlThumb and ImageUrlFull.
 */
using System;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
  public class ThemeDTO : ISubcategoryDTO
  {
    [JsonProperty("ThemeID")]
    public int ID { get; set; }
    [JsonProperty("Theme")]
    public string Name { get; set; }
    [JsonProperty("Image")]
    [Obsolete("this is replaced by ImageUrlThumb property")]
    public string ImageUrl { get; set; }
    [JsonProperty("Image2x")]
    [Obsolete("this is replaced by ImageUrlFull property")]
    public string Image2xUrl { get; set; }
    public string ImageUrlThumb { get; set; }
    public string ImageUrlFull { get; set; }
  }
}
