/*
 * Shows one browse tab view at a time, switching whenever the view model's SelectedTabIndex
 * changes by hiding the old view at once and fading in the new one.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowsePage : MvvmContentPage
    {
        private List<View> _tabViews;
        private View _currentTabView;
        
        public BrowsePage()
        {
            ViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ViewModels.IBrowseViewModel>();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            
            InitializeComponent();

            // Position in this list is the tab index, so 0 maps to _allView and 6 to
            // _genresBrowseView.
            _tabViews = new List<View>
            {
                _allView, _songBrowseView, _artistBrowseView, _albumBrowseView, 
                _newReleasesBrowseView, _themesBrowseView, _genresBrowseView
            };
            _currentTabView = _allView;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Throws InvalidCastException if the container supplies an IBrowseViewModel that is
            // not a BrowseViewModel.
            var viewModel = (ViewModels.BrowseViewModel)ViewModel;

            if (e.PropertyName == nameof(viewModel.SelectedTabIndex))
            {
                var currentTabView = _currentTabView;
                // An index outside 0 to 6 throws ArgumentOutOfRangeException.
                var nextTabView = _tabViews[viewModel.SelectedTabIndex];

                // Resetting opacity to 0 lets the next FadeTo(1) on this view start from
                // transparent.
                currentTabView.Opacity = 0;
                currentTabView.IsVisible = false;

                nextTabView.IsVisible = true;
                nextTabView.FadeTo(1);

                _currentTabView = nextTabView;
            }
        }
    }
}
