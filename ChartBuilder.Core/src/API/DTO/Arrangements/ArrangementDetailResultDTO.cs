/*
 * Result of an arrangement detail lookup: ID from "arrangementID", title, library, version, and
 * sections from "songSections". Sections starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;
using ChartBuilder.Core.API.DTO.Dralalio;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO.Arrangements
{
  public class ArrangementDetailResultDTO : ApiResultDTO
  {
    [JsonProperty("arrangementID")]
    public int ID { get; set; }
    public string Title { get; set; }
    public int LibraryID { get; set; }
    public int Version { get; set; }
    [JsonProperty("songSections")]
    public ICollection<ArrangementSectionDTO> Sections { get; set; } = new List<ArrangementSectionDTO>();
  }
}
