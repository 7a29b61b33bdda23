/*
 * Stores launch flags as booleans in Xamarin.Essentials Preferences; a key never written reads as
 * false, so both checks report true until SetLaunchFlag writes true to "hasRunBefore" or
 * "hasShownFirstLaunchExperienceBefore".
 */
using ChartBuilder.Core.Interfaces;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Services
{
    public class FirstLaunchService : IFirstLaunchService
    {
        public bool IsFirstTimeLaunchingApp()
        {
            return !Preferences.Get("hasRunBefore", false);
        }

        public void SetLaunchFlag(string flagKey, bool value)
        {
            Preferences.Set(flagKey, value);
        }

        public bool ShouldShowFirstLaunchExperience()
        {
            return !Preferences.Get("hasShownFirstLaunchExperienceBefore", false);
        }
    }
}
