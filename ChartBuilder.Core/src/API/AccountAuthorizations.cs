/*
 * Holds the two shapes of account credentials: username and password with device and platform, or
 * a token with country and restriction read from JSON. Both derive from an empty abstract base, so
 * either can be passed as one type.
 */
using ChartBuilder.Core.Enum;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API
{
    public abstract class AccountAuthorization
    {
    }

    public class BasicAccountAuthorization : AccountAuthorization
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string DeviceIdentifier { get; set; }

        public Platform Platform { get; set; }
    }

    public class TokenAccountAuthorization : AccountAuthorization
    {
        /// <summary>
        /// A single instance created once; its setters are public, so any change to it is seen by
        /// every user of NoAuth.
        /// </summary>
        public static TokenAccountAuthorization NoAuth { get; } = 
            new TokenAccountAuthorization{ Token = "" };

        [JsonProperty("hash")]
        public string Token { get; set; }

        public int CountryID { get; set; }

        [JsonProperty("restricted")]
        public bool IsRestricted { get; set; }
    }
}
