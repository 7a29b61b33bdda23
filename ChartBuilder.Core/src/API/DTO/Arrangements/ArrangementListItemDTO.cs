/*
 * One row of an arrangement list, mapping JSON "arrangementID", "arrangement" and "version" onto
 * ID, Title and Version.
 */
using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementListItemDTO
  {
    [JsonProperty("arrangementID")]
    public int ID { get; set; }
    [JsonProperty("arrangement")]
    public string Title { get; set; }
    [JsonProperty("version")]
    public int Version { get; set; }
  }
}
