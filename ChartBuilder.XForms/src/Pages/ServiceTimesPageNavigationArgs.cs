/*
 * Holds one navigation cache context ID and exposes it as a single-entry string dictionary for use
 * as navigation arguments.
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class ServiceTimesPageNavigationArgs
    {
        public ServiceTimesPageNavigationArgs(string navContextID) => NavigationCacheContextID = navContextID;

        public string NavigationCacheContextID { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // The key comes from nameof, so renaming the property also changes the dictionary key.
            return new Dictionary<string, string>()
            {
                { nameof(NavigationCacheContextID) , NavigationCacheContextID }
            };
        }
    }
}
