using ChartBuilder.Core.Enum;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistListResultDTO : ApiResultDTO
    {
        public SetlistListResultDTO()
        {
            Setlists = new List<SetlistLiteDTO>();
        }

        public List<SetlistLiteDTO> Setlists { get; set; }
        public int RoleID { get; set; }

        [JsonIgnore]
        public UserRole UserRole => UserRoleExtensions.FromRoleID(RoleID);
    }
}
