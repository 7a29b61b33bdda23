/*
 * Onboarding page that gets its view model from SimpleIoc, hides the status bar while shown and
 * exposes the main page's size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Pages {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : MvvmContentPage {

        public OnboardingPage ()
        {
            // Set before InitializeComponent, so the view model already exists while the XAML
            // loads.
            ViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IOnboardingViewModel>();
            InitializeComponent ();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            StatusBarService.HideStatusBar();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Restores the status bar that OnAppearing hid.
            StatusBarService.ShowStatusBar();
        }

        /// <summary>
        /// Read from the app's main page, not this page, on each access.
        /// </summary>
        public double BackgroundHeight => Application.Current.MainPage.Height;
        public double BackgroundWidth => Application.Current.MainPage.Width;
    }
}
