/*
 * Holds a cached context identifier and turns it into a one-entry string dictionary for
 * navigation.
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class AddToSetlistNavigationArgs
    {
        public AddToSetlistNavigationArgs(string navContextID)
        {
            NavigationCacheContextID = navContextID;
        }

        public string NavigationCacheContextID { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // Key comes from nameof, so renaming the property changes the key.
            return new Dictionary<string, string>() { [nameof(NavigationCacheContextID)] = NavigationCacheContextID };
        }
    }
}
