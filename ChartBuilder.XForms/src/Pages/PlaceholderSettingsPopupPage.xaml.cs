/*
 * Shows a popup for editing a setlist song's key, tempo and time signature, and returns the chosen
 * values. Show builds the page, loads the song into its view model, pushes it, waits for the view
 * model's result, then closes the popup.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    public partial class PlaceholderSettingsPopupPage : PopupPage
    {
        IPlaceholderSettingsViewModel _viewModel;

        public PlaceholderSettingsPopupPage()
        {
            InitializeComponent();
            // Each page gets a new view model instead of the container's shared one.
            BindingContext = _viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IPlaceholderSettingsViewModel>();
        }

        public static async Task<(Key key, int? bpm, TimeSignature timeSignature)> Show(SetlistSong setlistSong)
        {
            var popup = new PlaceholderSettingsPopupPage();
            popup._viewModel.Initialize(setlistSong);
            await PopupNavigation.Instance.PushAsync(popup);
            var result = await popup._viewModel.GetResultAsync();
            // This closes every open popup, not only this page.
            await PopupNavigation.Instance.PopAllAsync();
            return result;
        }

        void DropDownBackground_Tapped(object sender, System.EventArgs e)
        {
            // Tapping outside closes both drop-downs, whichever is open.
            _tempoDropDown.IsOpen = false;
            _timeSignaturesDropDown.IsOpen = false;
        }
    }
}
