/*
 * Result of saving an arrangement: its ID and version plus sections from "songSections". Unlike
 * the detail result, Sections has no default and stays null when unset.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementSaveResultDTO  : ApiResultDTO
  {
    [JsonProperty("arrangementID")]
    public int ID { get; set; }
    public int Version { get; set; }
    [JsonProperty("songSections")]
    public IEnumerable<ArrangementSectionDTO> Sections { get; set; }
  }
}
