/*
 * Modal setlist picker page that takes a new, uncached view model from the IoC container each time
 * it is built and disposes of it when the page disappears.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(NavigationCacheContextID), nameof(NavigationCacheContextID))]
    public partial class SetlistPickerPage : MvvmContentPage
    {
        public SetlistPickerPage()
        {
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistsViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// Write-only, so the Shell query parameter of the same name is just recorded as a
        /// navigation argument.
        /// </summary>
        public string NavigationCacheContextID { set => AddNavigationArg(nameof(NavigationCacheContextID), value); }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.Dispose();
        }
    }
}
