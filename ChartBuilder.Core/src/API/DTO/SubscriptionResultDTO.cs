/*
 * Subscription and account state returned by the API: customer and site IDs, license and
 * subscription IDs, types and expiry dates for several products, organizations, cloud access, role
 * and a set of flags.
 */
using ChartBuilder.Core.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SubscriptionResultDTO : ApiResultDTO
    {
        /// <summary>
        /// Only Organizations is given an empty list; every other member keeps its default until
        /// set.
        /// </summary>
        public SubscriptionResultDTO()
        {
            Organizations = new List<OrganizationDTO>();
        }

        public int CustomerID { get; set; }
        public string UserName { get; set; }
        public int SiteID { get; set; }
        public int ChartBuilderLicenseID { get; set; }
        public int ChartBuilderLicenseSubscriptionType { get; set; }
        /// <summary>
        /// The expiry and inactive dates are non-nullable DateTime, so when the JSON omits one it
        /// keeps DateTime.MinValue.
        /// </summary>
        public DateTime ChartBuilderDateExpiration { get; set; }
        public int ChartBuilderIndividualSubscriptionID { get; set; }
        public DateTime ChartBuilderIndividualDateInactive { get; set; }
        public int ChartBuilderIndividualSubscriptionType { get; set; }
        public int DralalioSubscriptionID { get; set; }
        public int DralalioSubscriptionType { get; set; }
        public DateTime DralalioDateInactive { get; set; }
        public List<OrganizationDTO> Organizations { get; set; }
        public int RehearsalMixLicenseID { get; set; }
        public DateTime RehearsalMixDateExpiration { get; set; }
        public bool HasCloud { get; set; }
        /// <summary>
        /// Several flags bind to short keys such as chartPro, individual, restricted and internal
        /// rather than their C# names.
        /// </summary>
        [JsonProperty("chartPro")]
        public bool IsDralalioChartPro { get; set; }
        public DateTime CloudDateExpiration { get; set; }
        [JsonProperty("individual")]
        public bool IsIndividual { get; set; }
        public CloudType CloudType { get; set; }
        public bool IsAdmin { get; set; }
        public int RoleID { get; set; }
        public int CountryID { get; set; }
        [JsonProperty("restricted")]
        public bool IsRestricted { get; set; }
        /// <summary>
        /// OrgOwnerUserID is read from ownerUserID.
        /// </summary>
        [JsonProperty("ownerUserID")]
        public int OrgOwnerUserID { get; set; }
        [JsonProperty("internal")]
        public bool IsInternalUser { get; set; }
        [JsonProperty("churchStreamingLicense")]
        public bool HasChurchStreamingLicense { get; set; }
        /// <summary>
        /// ChurchStreamLicenseExpiration uses the full churchStreamingLicenseDateExpiration key.
        /// </summary>
        [JsonProperty("churchStreamingLicenseDateExpiration")]
        public DateTime ChurchStreamLicenseExpiration { get; set; }

        /// <summary>
        /// Derived from RoleID on each read and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public UserRole UserRole => UserRoleExtensions.FromRoleID(RoleID);
    }
}
