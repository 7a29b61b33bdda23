/*
 * One person in a setlist's people list, identified by a user access ID and carrying role, admin
 * flag, names and avatar URL.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistPersonDTO
    {
        public SetlistPersonDTO()
        {
        }

        [JsonProperty("userAccessID")]
        public int ID { get; set; }
        public int RoleID { get; set; }
        public bool IsAdmin { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        [JsonProperty("imageURLFull")]
        public string AvatarURL { get; set; }
        /// <summary>
        /// IsViewer is read from the added key.
        /// </summary>
        [JsonProperty("added")]
        public bool IsViewer { get; set; }
    }
}
