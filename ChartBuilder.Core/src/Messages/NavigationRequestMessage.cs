/*
 * Requests navigation to a route with optional string arguments. NavigationArgs is null when none
 * are given, so check it before reading.
 */
namespace ChartBuilder.Core.Messages
{
    using System.Collections.Generic;

    public class NavigationRequestMessage
    {
        public NavigationRequestMessage(string navigationRoute, Dictionary<string, string> navigationArgs = null)
        {
            NavigationRoute = navigationRoute;
            NavigationArgs = navigationArgs;
        }

        public string NavigationRoute { get; }
        public Dictionary<string, string> NavigationArgs { get; set; }
    }
}
