/*
 * Request carrying a setlist's people: the base holds the setlist ID, and the user IDs go out
 * under the people key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class UpdateSetlistPeopleRequestDTO : SetlistRequestDTO
    {
        public UpdateSetlistPeopleRequestDTO(int setlistID, List<int> userIDs)
            : base(setlistID)
        {
            UserIDs = userIDs;
        }

        [JsonProperty("people")]
        public List<int> UserIDs { get; set; }
    }
}
