/*
 * Popup view model that closes every open popup, either through its close command or when a
 * CloseAdMessage arrives. Close unregisters the message handler first, so later messages no longer
 * reach this instance.
 */
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Rg.Plugins.Popup.Services;

namespace ChartBuilder.XForms.ViewModels
{
	public class AdsViewModel : ViewModelBase, IAdsViewModel
	{
		public AdsViewModel()
		{
			CloseCommand = new RelayCommand(() => Close());

			App.Messenger.Register<CloseAdMessage>(this, HandleCloseAdMessage);
		}

		public ICommand CloseCommand { get; }

		public void Close()
		{
			App.Messenger.Unregister<CloseAdMessage>(this, HandleCloseAdMessage);
			PopupNavigation.Instance.PopAllAsync();
		}

		private void HandleCloseAdMessage(CloseAdMessage obj) => Close();
	}
}
