// Stand-in for Xamarin.Essentials' Browser: there is no browser here, so the address is printed to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"Open in browser: {uri}");
            return Task.FromResult(true);
        }
    }
}
