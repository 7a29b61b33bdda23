using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public partial class FirstLaunchViewModel : FormsViewModel, IFirstLaunchViewModel
    {
        #region - Constructor -

        public FirstLaunchViewModel()        
        {
            SkipCommand = new RelayCommand(async () => await CloseAsync());
            LoginCommand = new RelayCommand(async () => await OpenLoginAsync());
            NextCommand = new RelayCommand(async () => await OpenOnboardingAsync());
        }

        #endregion

        #region - properties -

        public ICommand SkipCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand NextCommand { get; }

        public double ImageHeight => ResolveImageHeight();
        public double ImageWidth => ResolveImageWidth();

        #endregion

        #region - Private Methods -

        async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(true);
        }

        async Task OpenLoginAsync()
        {
            await FormsApp.Navigation.NavigateToAsync("///login", null, false);
        }

        async Task OpenOnboardingAsync()
        {
            await FormsApp.Navigation.NavigateToAsync("welcome", null, false);
        }

		#endregion
	}
}
