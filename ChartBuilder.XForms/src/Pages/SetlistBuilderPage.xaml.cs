/*
 * Builds the setlist builder layout in code: header, search and filter tabs above one shared row.
 * In that row, grids for all songs, library charts and cloud charts, plus an empty state, each
 * show or hide by a view-model flag.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    public partial class SetlistBuilderPage : MvvmContentPage
    {
        /// <summary>
        /// Holds this page so the header's close binding can read CloseCommand from the page's
        /// BindingContext.
        /// </summary>
        private SetlistBuilderPage _setlistBuilderPage;
        private CollectionView _allChartCollectionView;
        private CollectionView _libraryChartCollectionView;
        private CollectionView _cloudChartCollectionView;

        public SetlistBuilderPage()
        {
            // Takes a fresh, uncached view model instance, so each page object gets its own state.
            ViewModel = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistBuilderViewModel>();
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _setlistBuilderPage = this;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.ModalPresentationStyleProperty,
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.OverFullScreen);
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);

            var activityStyle = new Style(typeof(ActivityIndicator))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            };

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            rootGrid.Resources.Add("ActivityStyle", activityStyle);

            var bibConverter = (IValueConverter)Application.Current.Resources["bib"];

            // Header
            var headerView = new SetlistBuilderHeaderView { Padding = new Thickness(16, 8, 16, 0) };
            headerView.SetBinding(BindingContextProperty, "Setlist");
            headerView.SetBinding(SetlistBuilderHeaderView.CloseCommandProperty,
                new Binding("BindingContext.CloseCommand", source: _setlistBuilderPage));
            rootGrid.Children.Add(headerView);

            // Search
            var searchBarView = new SearchBarView { Margin = new Thickness(0, 16, 0, 0) };
            Grid.SetRow(searchBarView, 2);
            rootGrid.Children.Add(searchBarView);

            // Filter tabs
            var filterOptionsView = new SegmentedOptionsView
            {
                Margin = new Thickness(12, 0, 0, 20),
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 350
            };
            Grid.SetRow(filterOptionsView, 3);
            filterOptionsView.SetBinding(SegmentedOptionsView.ItemsSourceProperty, "SetlistBuilderFilterOptions");
            filterOptionsView.SetBinding(SegmentedOptionsView.SelectedIndexProperty, "SelectedTabIndex");
            rootGrid.Children.Add(filterOptionsView);

            // All songs
            var allSongsGrid = new Grid();
            Grid.SetRow(allSongsGrid, 4);
            allSongsGrid.SetBinding(IsVisibleProperty, "ShowAllSongs");

            var allSongsContent = new Grid
            {
                Margin = new Thickness(16, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var topSongsLabel = new Label
            {
                Margin = new Thickness(16, 0, 0, 5),
                FontFamily = "BoldFont",
                FontSize = 22,
                Text = (string)new TranslateExtension { Text = "TopSongsText" }.ProvideValue(null)
            };
            topSongsLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            allSongsContent.Children.Add(topSongsLabel);

            var allSongsRefreshView = new RefreshView();
            Grid.SetRow(allSongsRefreshView, 1);
            allSongsRefreshView.SetBinding(RefreshView.CommandProperty, "RefreshAllSongsCommand");
            allSongsRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsAllSongsRefreshing");
            allSongsRefreshView.SetBinding(IsVisibleProperty, new Binding("FetchAllTabChartIsBusy", converter: bibConverter));

            _allChartCollectionView = new CollectionView
            {
                RemainingItemsThreshold = 5,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            };
            _allChartCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "AllSongs");
            _allChartCollectionView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "FetchMoreAllRecordsCommand");
            _allChartCollectionView.ItemTemplate = CreateSongRowTemplate();
            allSongsRefreshView.Content = _allChartCollectionView;
            allSongsContent.Children.Add(allSongsRefreshView);

            var allSongsActivityIndicator = new ActivityIndicator { Style = activityStyle };
            Grid.SetRow(allSongsActivityIndicator, 1);
            allSongsActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "FetchAllTabChartIsBusy");
            allSongsActivityIndicator.SetBinding(IsVisibleProperty, "FetchAllTabChartIsBusy");
            allSongsContent.Children.Add(allSongsActivityIndicator);

            allSongsGrid.Children.Add(allSongsContent);
            rootGrid.Children.Add(allSongsGrid);

            // Library charts
            var libraryGrid = new Grid();
            Grid.SetRow(libraryGrid, 4);
            libraryGrid.SetBinding(IsVisibleProperty, "ShowLibraryCharts");

            var libraryRefreshView = new RefreshView();
            libraryRefreshView.SetBinding(RefreshView.CommandProperty, "RefreshLibraryChartsCommand");
            libraryRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsLibraryChartsRefreshing");
            libraryRefreshView.SetBinding(IsVisibleProperty, new Binding("FetchAllLibraryChartsIsBusy", converter: bibConverter));

            _libraryChartCollectionView = new CollectionView
            {
                RemainingItemsThreshold = 5,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            };
            _libraryChartCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "LibraryCharts");
            _libraryChartCollectionView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "FetchMoreLibraryRecordsCommand");
            _libraryChartCollectionView.ItemTemplate = CreateLibraryChartTemplate();
            libraryRefreshView.Content = _libraryChartCollectionView;
            libraryGrid.Children.Add(libraryRefreshView);

            var libraryActivityIndicator = new ActivityIndicator { Style = activityStyle };
            libraryActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "FetchAllLibraryChartsIsBusy");
            libraryActivityIndicator.SetBinding(IsVisibleProperty, "FetchAllLibraryChartsIsBusy");
            libraryGrid.Children.Add(libraryActivityIndicator);

            rootGrid.Children.Add(libraryGrid);

            // Cloud charts
            var cloudGrid = new Grid();
            Grid.SetRow(cloudGrid, 4);
            cloudGrid.SetBinding(IsVisibleProperty, "ShowCloudCharts");

            var cloudRefreshView = new RefreshView();
            cloudRefreshView.SetBinding(RefreshView.CommandProperty, "RefreshCloudChartsCommand");
            cloudRefreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsCloudChartsRefreshing");
            cloudRefreshView.SetBinding(IsVisibleProperty, new Binding("FetchCloudChartsIsBusy", converter: bibConverter));

            _cloudChartCollectionView = new CollectionView
            {
                RemainingItemsThreshold = 5,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
            };
            _cloudChartCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "CloudCharts");
            _cloudChartCollectionView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "FetchMoreCloudRecordsCommand");
            _cloudChartCollectionView.ItemTemplate = CreateLibrarySongTemplate();
            cloudRefreshView.Content = _cloudChartCollectionView;
            cloudGrid.Children.Add(cloudRefreshView);

            var cloudActivityIndicator = new ActivityIndicator { Style = activityStyle };
            cloudActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "FetchCloudChartsIsBusy");
            cloudActivityIndicator.SetBinding(IsVisibleProperty, "FetchCloudChartsIsBusy");
            cloudGrid.Children.Add(cloudActivityIndicator);

            rootGrid.Children.Add(cloudGrid);

            // Empty state
            var emptyStateView = new EmptyStateView
            {
                EmptyTitleText = (string)new TranslateExtension { Text = "NoResultsFoundTitleText" }.ProvideValue(null),
                ImageSource = (ImageSource)new ImageSourceExtension { Source = "empty.svg" }.ProvideValue(null),
                OfflineText = (string)new TranslateExtension { Text = "OfflineEmptySetlistsMessageText" }.ProvideValue(null)
            };
            Grid.SetRow(emptyStateView, 4);
            emptyStateView.SetBinding(EmptyStateView.EmptyTextProperty, "EmptyViewDetailText");
            emptyStateView.SetBinding(IsVisibleProperty, "ShowEmptyView");
            rootGrid.Children.Add(emptyStateView);

            Content = rootGrid;
        }
    }
}
