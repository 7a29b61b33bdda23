/*
 * Shows the service times page: the constructor gives it a new view model from the MvvmLight
 * container, and a Shell query value is passed to the base page as a navigation argument.
 */
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(NavigationCacheContextID), nameof(NavigationCacheContextID))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTimesPage : MvvmContentPage
    {
        public ServiceTimesPage()
        {
            // The view model is not kept in the container, so each page instance gets its own.
            ViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstanceWithoutCaching<IServiceTimesViewModel>();

            InitializeComponent();
        }

        /// <summary>
        /// Shell fills this write-only property from the navigation query, then hands the value on
        /// to AddNavigationArg.
        /// </summary>
        public string NavigationCacheContextID { set =>   AddNavigationArg(nameof(NavigationCacheContextID), value); }
    }
}
