/*
 * Full setlist from the API: title, date, tag, notes, change note, pin state, flags, service
 * times, songs and a RoleID.
 */
using ChartBuilder.Core.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistResultDTO : ApiResultDTO
    {
        /// <summary>
        /// Only Songs gets an empty list; Times stays null unless the JSON supplies it.
        /// </summary>
        public SetlistResultDTO()
        {
            Songs = new List<SetlistSongDTO>();
        }

        [JsonProperty("setlistID")]
        public int ID { get; set; }
        public string Title { get; set; }
        [JsonProperty("dateSetlist")]
        public DateTime SetlistDate { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Description and ChangeNote come from the notes and comment keys respectively.
        /// </summary>
        [JsonProperty("notes")]
        public string Description { get; set; }
        [JsonProperty("comment")]
        public string ChangeNote { get; set; }
        public int Version { get; set; }
        [JsonProperty("pinned")]
        public bool IsPinned { get; set; }
        public int SongCount { get; set; }
        public double Duration { get; set; }
        public List<SetlistSongDTO> Songs { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
        public bool Reported { get; set; }
        public int ServiceTypeID { get; set; }
        public IEnumerable<ServiceTimeDTO> Times { get; set; }
        public int RoleID { get; set; }

        /// <summary>
        /// Computed on each read from RoleID through UserRoleExtensions.FromRoleID and kept out of
        /// JSON by JsonIgnore; SubscriptionResultDTO does the same.
        /// </summary>
        [JsonIgnore]
        public UserRole UserRole => UserRoleExtensions.FromRoleID(RoleID);
    }
}
