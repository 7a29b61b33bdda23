using ChartBuilder.Core.Enum;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class AuthenticationResultDTO : SubscriptionResultDTO
    {
        public AuthenticationResultDTO()
        {
        }

        public int UserID { get; set; }
        public int UserAccessID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserAvatarUrl { get; set; }
        [JsonProperty("hash")]
        public string Token { get; set; }
        public string OrganizationTitle { get; set; }
        public string OrganizationAvatarUrl { get; set; }
        public bool AllowPinnedSetlist { get; set; }
        public ApiResultType DefaultOrgResult { get; set; }
        public string DefaultOrgMessage { get; set; }
        public string DefaultOrgTitle { get; set; }
        public string DefaultOrgButton { get; set; }
        public string DefaultOrgUrl { get; set; }
    }
}
