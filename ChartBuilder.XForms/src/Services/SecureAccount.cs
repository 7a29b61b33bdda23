/*
 * Container serialized to JSON for secure storage: a service ID, the user ID as text, and a
 * string-to-string property bag.
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.Services
{
    public class SecureAccount
    {
        public string ServiceId { get; set; }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
