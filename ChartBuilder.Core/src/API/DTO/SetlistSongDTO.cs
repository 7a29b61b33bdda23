/*
 * One song inside a setlist, carrying its content reference, arrangement, artist and album,
 * original and chosen key, chart language, tempo, timing, status and sections. Many properties
 * take their JSON keys from JsonProperty rather than their C# names, so renaming a property does
 * not change its key, but editing an attribute does.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistSongDTO
    {
        public SetlistSongDTO()
        {
            // Sections starts as an empty list rather than null.
            Sections = new List<SetlistSongSectionDTO>();
        }

        /// <summary>
        /// The setlist song ID is read from setlistSongID and the title from song.
        /// </summary>
        [JsonProperty("setlistSongID")]
        public int ID { get; set; }
        public int ContentID { get; set; }
        public WelroDexContentType ContentType { get; set; }
        [JsonProperty("song")]
        public string Title { get; set; }
        public int ArrangementID { get; set; }
        public string Arrangement { get; set; }
        public int ArrangementVersion { get; set; }
        public int ArtistID { get; set; }
        public string Artist { get; set; }
        /// <summary>
        /// AlbumID is a string here, while ArtistID is an int.
        /// </summary>
        public string AlbumID { get; set; }
        public string Album { get; set; }
        [Obsolete("replaced by ImageUrl[X] properties")]
        public string AlbumUrl { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public int KeyID { get; set; }
        public string Key { get; set; }
        public bool Available { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// OriginalLanguageID is read from languageID, while the three Cl keys below hold the chart
        /// language ID and the selected language ID and name.
        /// </summary>
        [JsonProperty("languageID")]
        public int OriginalLanguageID { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// ClID is the same key ChartRequestDTO sends, and both hold an int chart language ID.
        /// </summary>
        [JsonProperty("ClID")]
        public int ChartLanguageID { get; set; }
        [JsonProperty("ClLanguageID")]
        public int SelectedLanguageID { get; set; }
        [JsonProperty("ClLanguageTitle")]
        public string SelectedLanguageName { get; set; }
        public decimal Bpm { get; set; }
        [JsonProperty("placeHolder")]
        public bool ShowPlaceholder { get; set; }
        public double Duration { get; set; }
        public int TimeID { get; set; }
        public string TimeSignature { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
        public List<SetlistSongSectionDTO> Sections { get; set; }
        /// <summary>
        /// Status is read from songStatus.
        /// </summary>
        [JsonProperty("songStatus")]
        public int Status { get; set; }
    }
}
