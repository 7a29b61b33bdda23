/*
 * Resolves an album view model through MVVM Light and passes the Shell "AlbumID" query value to
 * AddNavigationArg. It also exposes the header height that the phone layout binds to. On phones it
 * switches the status bar theme when the page appears and disappears.
 */
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(AlbumID), "AlbumID")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbumPage : MvvmContentPage
    {
        private const int HEADER_HEIGHT = 156;
        double _headerHeight;
        public double HeaderHeight
        {
            get { return _headerHeight; }
            private set
            {
                // Returns early on an equal value, so no change notification is raised.
                if (_headerHeight == value)
                    return;

                _headerHeight = value;
                OnPropertyChanged(nameof(HeaderHeight));
            }
        }

        public string AlbumID
        {
            // Shell sets this from the query string; the value is only forwarded, so there is no
            // getter.
            set { AddNavigationArg(nameof(AlbumID), value); }
        }

        public AlbumPage()
        {
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IAlbumViewModel>();
            HeaderHeight = HEADER_HEIGHT;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                ApplyStatusBarTheme(showingPage: true);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                ApplyStatusBarTheme(showingPage: false);
            }
        }

        private void ApplyStatusBarTheme(bool showingPage)
        {
            // Appearing on iOS forces Dark over the darkened header; Android, and leaving the
            // page, use FormsApp.CurrentTheme.
            var themeToApply = showingPage && Device.RuntimePlatform == Device.iOS ? Core.Enum.ApplicationTheme.Dark : FormsApp.CurrentTheme;
            StatusBarService.UpdateTheme(themeToApply);
        }
    }
}
