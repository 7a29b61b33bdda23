/*
 * Runs NavigateTo on the main thread through the IDevice resolved from SimpleIoc. The method
 * returns before navigation happens, so callers cannot assume the page is already shown.
 */
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;

namespace ChartBuilder.Core.Utility
{
    public static class NavigationServiceExtensions
    {
        public static void NavigateOnMainThread(this INavigationService navigationService, string pageKey, object navigationContext = null)
        {
            var device = SimpleIoc.Default.GetInstance<IDevice>();
            device.BeginInvokeOnMainThread(() => { navigationService.NavigateTo(pageKey, navigationContext); });
        }
    }
}
