/*
 * Lets the user pick a navigation action to map to an external device key. A new view model is
 * resolved per page, and the navigation service is switched into key-mapping mode while the page
 * is visible. Tapping an action view marks it as the selected button and passes its action to the
 * view model.
 */
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalControllerPage : MvvmContentPage
    {
        public ExternalControllerPage()
        {
            // Resolved before InitializeComponent runs, so ViewModel is already set when the XAML
            // is loaded.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IExternalControllerViewModel>();

            InitializeComponent();
        }

        private IExternalControllerViewModel ExternalControllerViewModel => (IExternalControllerViewModel) ViewModel;

        private void Action_Tapped(object sender, EventArgs e)
        {
            // The cast throws if this handler is wired to any other view type.
            var action = (Views.NavigationDeviceActionView) sender;
            // Each of the four buttons is compared with the sender, so at most one stays selected;
            // an unlisted sender deselects all four.
            _btnPagePrevious.IsSelected = action == _btnPagePrevious;
            _btnPageNext.IsSelected = action == _btnPageNext;
            _btnSongNext.IsSelected = action == _btnSongNext;
            _btnSongPrevious.IsSelected = action == _btnSongPrevious;

            ExternalControllerViewModel.SelectedAction = action.Action;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ExternalControllerViewModel.NavigationDeviceServiceMode = Core.Enum.NavigationDeviceServiceMode.DeviceKeyMapping;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Restored on leaving so device keys drive chart navigation again.
            ExternalControllerViewModel.NavigationDeviceServiceMode = Core.Enum.NavigationDeviceServiceMode.ChartNavigation;
        }

        private void DropDownBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping outside the open list closes it without changing the selection.
            _dropDown.IsOpen = false;
        }
    }
}
