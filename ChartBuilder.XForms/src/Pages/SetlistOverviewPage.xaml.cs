/*
 * Code-behind for a Shell page showing a setlist overview. Navigation query values are forwarded
 * as navigation args. A view model resolved from the IoC container drives the page. The page
 * slides a details menu up over a dimmed backdrop whenever the view model's IsSetlistMenuOpen flag
 * changes. The status bar theme changes on appearing and disappearing, and the back button closes
 * an open menu before navigating back.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty("SetlistID", "SetlistID")]
    [QueryProperty("Version", "Version")]
    [QueryProperty("Name", "Name")]
    [QueryProperty("Date", "Date")]
    [QueryProperty("Duration", "Duration")]
	[QueryProperty("ShowDemoSetlist", "ShowDemoSetlist")]
    public partial class SetlistOverviewPage : MvvmContentPage
    {
        /// <summary>
        /// Chosen by idiom in the constructor: phones get 132, every other idiom gets 236.
        /// </summary>
        private const int HEADER_PHONE_HEIGHT = 132;
        private const int HEADER_TABLET_HEIGHT = 236;
        private const int VIEW_SETLIST_DEFAULT_MARGIN = 20;

        private SetlistOverviewTabView _tabView;
        private Thickness _viewSetlistButtonMargin;
        private double _headerHeight;

        public SetlistOverviewPage()
        {
            // Requests an uncached instance, so each page gets its own view model.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistOverviewViewModel>();
            ViewModel.PropertyChanged += SetlistOverviewViewModel_PropertyChanged;
            ViewSetlistButtonMargin = new Thickness(VIEW_SETLIST_DEFAULT_MARGIN);

            HeaderHeight = Device.Idiom == TargetIdiom.Phone ? HEADER_PHONE_HEIGHT : HEADER_TABLET_HEIGHT;

            // Margin and header height are set before the XAML is built, so bindings see them on
            // first load.
            InitializeComponent();
        }

        /// <summary>
        /// Shell calls these write-only setters with matching query values, and each is stored by
        /// key through AddNavigationArg.
        /// </summary>
        public string SetlistID { set => AddNavigationArg("SetlistID", value); }
        public string Version { set => AddNavigationArg("Version", value); }
        public string Name { set => AddNavigationArg("Name", value); }
        public string Date { set => AddNavigationArg("Date", value); }
        public string Duration { set => AddNavigationArg("Duration", value); }
		public string ShowDemoSetlist { set => AddNavigationArg("ShowDemoSetlist", value); }

        public Thickness ViewSetlistButtonMargin
        {
            get => _viewSetlistButtonMargin;
            private set
            {
                // Equal values return early so bindings are not notified when nothing changed.
                if (_viewSetlistButtonMargin == value) return;
                _viewSetlistButtonMargin = value;
                OnPropertyChanged();
            }
        }

        public double HeaderHeight
        {
            get => _headerHeight;
            private set
            {
                if (_headerHeight == value) return;
                _headerHeight = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ApplyStatusBarTheme(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ApplyStatusBarTheme(false);

            // Closing the menu on leave also runs the close animation through the PropertyChanged
            // handler.
            if (ViewModel is SetlistOverviewViewModel viewModel)
            {
                viewModel.IsSetlistMenuOpen = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Always returns true, so the platform never handles back itself: an open menu is
            // closed first, otherwise the view model's back command runs.
            if (ViewModel is SetlistOverviewViewModel viewModel)
            {
                if (viewModel.IsSetlistMenuOpen)
                {
                    viewModel.IsSetlistMenuOpen = false;
                    return true;
                }

                viewModel.NavigateBackCommand.Execute(null);
            }

            return true;
        }

        private void ApplyStatusBarTheme(bool showingPage)
        {
            // Only on iOS and only while showing is the status bar forced dark; otherwise it
            // follows the app's current theme.
            var theme = showingPage && Device.RuntimePlatform == Device.iOS
                ? ApplicationTheme.Dark
                : FormsApp.CurrentTheme;

            StatusBarService.UpdateTheme(theme);
        }

        private async void SetlistOverviewViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel is SetlistOverviewViewModel viewModel)
            {
                if (e.PropertyName == nameof(SetlistOverviewViewModel.IsSetlistMenuOpen))
                {
                    uint animationTime = 150;

                    // The closed position moves the menu down by its own height plus 300, e.g. a
                    // 400-high menu goes to 700, fully off-screen.
                    double translationY = viewModel.IsSetlistMenuOpen
                        ? 0
                        : _setlistDetailsMenu.Height + 300;

                    // The backdrop is shown before fading in and hidden only after fading out, so
                    // the fade stays visible.
                    if (viewModel.IsSetlistMenuOpen)
                    {
                        _backgroundMenuGrid.IsVisible = true;
                    }

                    // Dimming is stronger in the dark theme (0.5) than in the light one (0.3).
                    double visibleOpacity = FormsApp.CurrentTheme == ApplicationTheme.Dark
                        ? 0.5
                        : 0.3;

                    double opacity = viewModel.IsSetlistMenuOpen ? visibleOpacity : 0;

                    // Fade and slide run together over the same 150 ms.
                    await Task.WhenAll(
                        _backgroundMenuGrid.FadeTo(opacity, animationTime),
                        _setlistDetailsMenu.TranslateTo(0, translationY, animationTime));

                    // The flag is re-read after the await, so a menu reopened mid-animation keeps
                    // its backdrop.
                    if (!viewModel.IsSetlistMenuOpen)
                    {
                        _backgroundMenuGrid.IsVisible = false;
                    }
                }
            }
        }

        private void SetlistDetailsMenu_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the clip rectangle at the origin and matched to the menu's size each time it
            // changes.
            _menuClipRectangle.Rect = new Rect
            {
                Height = _setlistDetailsMenu.Height,
                Width = _setlistDetailsMenu.Width
            };
        }
    }
}
