/*
 * Backs the first-launch screen. Three commands leave it through FormsApp.Navigation: by going
 * back, by opening login or by opening onboarding. Two properties give the picture size for the
 * current device idiom.
 */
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
            // Each async lambda becomes the command's action, so Execute returns before navigation
            // finishes and a second tap can start another navigation.
            SkipCommand = new RelayCommand(async () => await CloseAsync());
            LoginCommand = new RelayCommand(async () => await OpenLoginAsync());
            NextCommand = new RelayCommand(async () => await OpenOnboardingAsync());
        }

        #endregion

        #region - properties -

        public ICommand SkipCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand NextCommand { get; }

        /// <summary>
        /// Both sizes are recomputed from Device.Idiom on every read and raise no change
        /// notification.
        /// </summary>
        public double ImageHeight => ResolveImageHeight();
        public double ImageWidth => ResolveImageWidth();

        /// <summary>
        /// The size of the first-launch picture: 332 x 212 on phones, 455 x 290 elsewhere.
        /// </summary>
        private double ResolveImageHeight() => Device.Idiom == ChartBuilder.Core.Enum.DeviceIdiom.Phone ? 212 : 290;
        private double ResolveImageWidth() => Device.Idiom == ChartBuilder.Core.Enum.DeviceIdiom.Phone ? 332 : 455;

        #endregion

        #region - Private Methods -

        async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(true);
        }

        async Task OpenLoginAsync()
        {
            // Login uses a route starting with "///", while onboarding uses the plain "welcome"
            // route; neither passes arguments.
            await FormsApp.Navigation.NavigateToAsync("///login", null, false);
        }

        async Task OpenOnboardingAsync()
        {
            await FormsApp.Navigation.NavigateToAsync("welcome", null, false);
        }

		#endregion
	}
}
