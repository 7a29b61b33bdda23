/*
 * Carries a navigation cache context ID and a skip-for-now flag, flattening both into string
 * key/value pairs for page navigation.
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class InAppPurchaseNavigationArgs
    {

        public InAppPurchaseNavigationArgs (string navContextID, bool showSkipForNow)
        {
            NavigationCacheContextID = navContextID;
            ShowSkipForNow = showSkipForNow;

        }

        public string NavigationCacheContextID { get; }
        public bool ShowSkipForNow { get; }

        public Dictionary<string, string> ToNavigationArgs ()
        {
            return new Dictionary<string, string> ()
            {
                { "NavigationCacheContextID", this.NavigationCacheContextID },
                { "ShowSkipForNow", this.ShowSkipForNow.ToString ()  }
            };
        }
    }
}
