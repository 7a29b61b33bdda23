/*
 * Sets up a setlist details page that resolves its own view model from the container and forwards
 * three navigation query values to the base page as named arguments. Tapping the drop-down
 * background closes the service-types drop-down.
 */
using System;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty("CreateSetlist", "CreateSetlist")]
    [QueryProperty("CreateFromSetlistID", "CreateFromSetlistID")]
    [QueryProperty("NavigationCacheContextID", "NavigationCacheContextID")]
    public partial class SetlistDetailsPage : MvvmContentPage
    {
        private ISetlistDetailsViewModel _viewModel { get; }

        public SetlistDetailsPage()
        {
            // Resolved without caching, so each page instance gets its own view model rather than
            // a shared one.
            ViewModel = _viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistDetailsViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// Write-only targets for the matching QueryProperty keys; each value is passed on under
        /// its own property name.
        /// </summary>
        public string CreateSetlist { set => AddNavigationArg(nameof(CreateSetlist), value); }
        public string CreateFromSetlistID { set => AddNavigationArg(nameof(CreateFromSetlistID), value); }
        public string NavigationCacheContextID { set => AddNavigationArg(nameof(NavigationCacheContextID), value); }

        private void DropDownBackground_Tapped(object sender, EventArgs e) => _serviceTypesDropDown.IsOpen = false;
    }
}
