/*
 * Summary of a setlist with its date, counts, duration, flags, songs and team members;
 * JsonProperty renames several fields to the keys setlistID, dateSetlist, comment and members.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistLiteDTO
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be enumerated without a null check.
        /// </summary>
        public SetlistLiteDTO()
        {
            Songs = new List<SetlistSongLiteDTO>();
            TeamMembers = new List<SetlistTeamMemberDTO>();
        }
        [JsonProperty("setlistID")]
        public int ID { get; set; }
        public string Title { get; set; }
        [JsonProperty("dateSetlist")]
        public DateTime SetlistDate { get; set; }
        public int Version { get; set; }
        public int SongCount { get; set; }
        public double Duration { get; set; }
        public bool Pinned { get; set; }
        /// <summary>
        /// ChangeNote travels as comment, as it does in SetlistResultDTO.
        /// </summary>
        [JsonProperty("comment")]
        public string ChangeNote { get; set; }
        public List<SetlistSongLiteDTO> Songs { get; set; }
        /// <summary>
        /// Team members are read from the members key.
        /// </summary>
        [JsonProperty("members")]
        public List<SetlistTeamMemberDTO> TeamMembers { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
        public bool Reported { get; set; }
        public int ServiceTypeID { get; set; }
    }
}
