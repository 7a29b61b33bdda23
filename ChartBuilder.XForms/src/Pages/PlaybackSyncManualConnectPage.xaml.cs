/*
 * Shows a popup whose view model is resolved fresh from the container and used as its binding
 * context. A successful connect closes the popup, and closing disposes the view model and pops
 * every open popup.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.XForms.ViewModels;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using GalaSoft.MvvmLight.Command;
using Rg.Plugins.Popup.Services;

namespace ChartBuilder.XForms.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlaybackSyncManualConnectPage : PopupPage
	{
		public ICommand ClosePageCommand { get; }
		public ICommand ConnectCommand { get; }

		private IPlaybackSyncManualConnectViewModel _viewModel;

		public PlaybackSyncManualConnectPage ()
		{
			ClosePageCommand = new RelayCommand(ClosePage);
			ConnectCommand = new RelayCommand(async () => await ConnectAsync());

			InitializeComponent ();

			// Without caching, each page gets its own view model instance, which ClosePage
			// disposes.
			_viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IPlaybackSyncManualConnectViewModel>();
			BindingContext = _viewModel;
		}

		private async Task ConnectAsync()
        {
			LogicResultType connectionResult = await _viewModel.ConnectAsync();

			// On any other result the popup stays open.
			if (connectionResult == LogicResultType.Success)
            {
				ClosePage();
            }
		}

		private void ClosePage()
        {
			_viewModel.Dispose();

			// The returned task is not awaited, so ClosePage returns before the popups are gone.
			PopupNavigation.Instance.PopAllAsync();
		}
	}
}
