/*
 * Backs a library screen with three tabs (all songs, purchased and cloud), each with its own
 * observable song list, page counter, page total, busy flag and refreshing flag. A full fetch from
 * the base class loads page one of each tab in turn through the service. Refresh and fetch-more
 * commands reload or extend a single tab. All three fetch methods share one paging scheme: a reset
 * starts at page one with an unbounded total, and the service result then sets the real page
 * number and total. Connectivity changes reset every tab, a login message drops the lists, and the
 * empty view is derived from the visible tab's list and flags.
 */
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using System.Threading.Tasks;
using System;
using ChartBuilder.Core.LogicResults;
using System.Linq;
using System.Collections.Generic;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Messages;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class LibraryViewModel : BrowseViewModelBase, ILibraryViewModel
    {
        #region Private data members
        /// <summary>
        /// Source of every library page request; the three tabs call the same GetLibrarySongsAsync
        /// and differ only in the filter they pass.
        /// </summary>
        private readonly IDralalioService _dralalioService;

        /// <summary>
        /// Search text of the last full fetch; the refresh and fetch-more paths reuse it, so paging
        /// continues within that same search.
        /// </summary>
        private string _searchText;
        private int _selectedTabIndex;

        /// <summary>
        /// Last page loaded per tab, set to 1 on a reset; a fetch-more raises it by one before the
        /// request and lowers it again if the request fails.
        /// </summary>
        private int _allCurrentPage;
        private int _cloudCurrentPage;
        private int _purchasedCurrentPage;

        /// <summary>
        /// Page totals per tab; a reset sets them to int.MaxValue so the first page always passes
        /// the range check, and a successful result replaces them with the service's total.
        /// </summary>
        private int _allTotalPages;
        private int _cloudTotalPages;
        private int _purchasedTotalPages;

        /// <summary>
        /// Stays false until the first full fetch has finished, which keeps ShowEmptyView false
        /// while nothing has been requested yet.
        /// </summary>
        private bool _hasFetchedRecords;

        /// <summary>
        /// Per-tab guards: a fetch that starts while another for the same tab is running returns at
        /// once without requesting anything.
        /// </summary>
        private bool _fetchAllTabChartIsBusy;
        private bool _fetchCloudChartsIsBusy;
        private bool _fetchAllPurchasedChartsIsBusy;

        private System.Collections.ObjectModel.ObservableCollection<LibrarySong> _allCharts;
        private System.Collections.ObjectModel.ObservableCollection<LibrarySong> _cloudCharts;
        private System.Collections.ObjectModel.ObservableCollection<LibrarySong> _purchasedCharts;

        /// <summary>
        /// Bound refreshing flags; each fetch clears its own in finally, so the indicator stops
        /// whether the request succeeded, failed or was skipped.
        /// </summary>
        private bool _isAllChartsRefreshing;
        private bool _isCloudChartsRefreshing;
        private bool _isPurchasedChartsRefreshing;
        #endregion

        #region Constructors
        /// <summary>
        /// The tab options are built in the same order that SelectedTabIndex uses (all 0, purchased
        /// 1, cloud 2), and the lists start empty so bindings and ShowEmptyView have a list before
        /// the first fetch.
        /// </summary>
        public LibraryViewModel(IDralalioService chartService)
        {
            _dralalioService = chartService;
            PreviewChartCommand = new RelayCommand<LibrarySong>(PreviewChart, PreviewChartCanExecute);
            AddChartToSetlistCommand = new RelayCommand<LibrarySong>(AddToSetlist);
            RefreshAllChartsCommand = new RelayCommand(RefreshAllCharts);
            RefreshPurchasedChartsCommand = new RelayCommand(RefreshPurchasedCharts);
            RefreshCloudChartsCommand = new RelayCommand(RefreshCloudCharts);
            FetchMoreAllRecordsCommand = new RelayCommand(FetchMoreAllRecords);
            FetchMoreCloudRecordsCommand = new RelayCommand(FetchMoreCloudRecords);
            FetchMorePurchasedRecordsCommand = new RelayCommand(FetchMorePurchasedRecords);
            TabOptions = new List<ISelectableOption>
            {
                new SelectableOption {Title = AppResources.AllSongsText, IsSelected = true},
                new SelectableOption {Title = AppResources.PurchasedText},
                new SelectableOption {Title = AppResources.CloudText}
            };

            AllCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>();
            CloudCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>();
            PurchasedCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>();

            // On login all three lists are dropped and on logout the search text is cleared; see
            // the two handlers at the end.
            MessengerInstance.Register<LoggedInMessage>(this, HandleLoggedInMessage);
            MessengerInstance.Register<LoggedOutMessage>(this, HandleLoggedOutMessage);
        }
        #endregion

        #region Commands
        public ICommand PreviewChartCommand { get; }
        public ICommand AddChartToSetlistCommand { get; }
        public ICommand RefreshAllChartsCommand { get; }
        public ICommand RefreshPurchasedChartsCommand { get; }
        public ICommand RefreshCloudChartsCommand { get; }
        public ICommand FetchMoreAllRecordsCommand { get; }
        public ICommand FetchMoreCloudRecordsCommand { get; }
        public ICommand FetchMorePurchasedRecordsCommand { get; }
        #endregion

        #region Properties
        public System.Collections.ObjectModel.ObservableCollection<LibrarySong> AllCharts
        {
            get => _allCharts;
            // Equals compares references for these collections, so assigning a new collection
            // always raises; ShowEmptyView is raised as well because it reads the list's Count.
            private set { if (Equals(_allCharts, value)) { return; } _allCharts = value; RaisePropertyChanged(nameof(ShowEmptyView)); RaisePropertyChanged(); }
        }

        public System.Collections.ObjectModel.ObservableCollection<LibrarySong> CloudCharts
        {
            get => _cloudCharts;
            private set
            {
                if (Equals(_cloudCharts, value)) { return; }
                _cloudCharts = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<LibrarySong> PurchasedCharts
        {
            get => _purchasedCharts;
            private set
            {
                if (Equals(_purchasedCharts, value)) { return; }
                _purchasedCharts = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each refreshing setter also raises ShowEmptyView, since the empty view stays hidden
        /// while its tab is refreshing.
        /// </summary>
        public bool IsAllChartsRefreshing
        {
            get => _isAllChartsRefreshing;
            set
            {
                if (_isAllChartsRefreshing == value) { return; }
                _isAllChartsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
            }
        }

        public bool IsCloudChartsRefreshing
        {
            get => _isCloudChartsRefreshing;
            set
            {
                if (_isCloudChartsRefreshing == value) { return; }
                _isCloudChartsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
            }
        }

        public bool IsPurchasedChartsRefreshing
        {
            get => _isPurchasedChartsRefreshing;
            set
            {
                if (_isPurchasedChartsRefreshing == value) { return; }
                _isPurchasedChartsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
            }
        }

        public bool ShowEmptyView => ResolveShowEmptyView();

        public List<ISelectableOption> TabOptions { get; }

        /// <summary>
        /// Changing the tab re-raises ShowEmptyView and the three Show flags, because all of them
        /// derive from this index.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) { return; }
                _selectedTabIndex = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ShowAllCharts));
                RaisePropertyChanged(nameof(ShowPurchasedCharts));
                RaisePropertyChanged(nameof(ShowCloudCharts));
            }
        }

        public bool ShowAllCharts => SelectedTabIndex == 0;

        public bool ShowPurchasedCharts => SelectedTabIndex == 1;

        public bool ShowCloudCharts => SelectedTabIndex == 2;
        #endregion

        #region Public methods
        /// <summary>
        /// OverrideInitializeCheck is true when AllCharts is null or empty (the ?. yields null, and
        /// null != true), for example after a login message has dropped the lists; clearing
        /// _isSongSelected lets PreviewChartCanExecute return true again.
        /// </summary>
        public override Task InitializeAsync(Dictionary<string, string> args)
        {
            OverrideInitializeCheck = AllCharts?.Any() != true;
            _isSongSelected = false;
            return base.InitializeAsync(args);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Stores the search text, then awaits a reset of each tab in sequence (purchased, cloud,
        /// then all) before marking records as fetched; every tab restarts at page one.
        /// </summary>
        protected override async Task FetchRecordsAsync(string searchText = null, bool loadMore = true)
        {
            _searchText = searchText;
            await FetchPurchasedChartsAsync(false);
            await FetchCloudChartsAsync(false);
            await FetchAllTabChartsAsync(false);
            _hasFetchedRecords = true;
        }

        /// <summary>
        /// The command handlers are async void, so a command returns at its first pending await and
        /// the fetch finishes later.
        /// </summary>
        private async void RefreshAllCharts()
        {
            await FetchAllTabChartsAsync(false);
        }

        private async void RefreshCloudCharts()
        {
            await FetchCloudChartsAsync(false);
        }

        private async void RefreshPurchasedCharts()
        {
            await FetchPurchasedChartsAsync(false);
        }

        /// <summary>
        /// Loads one page of the all-songs tab: with loadMore false it restarts at page one and
        /// replaces AllCharts, and with loadMore true it requests the next page and appends.
        /// Example: after page 3 of 3 has loaded, a fetch-more computes page 4, which is above the
        /// total, so it returns without a request.
        /// </summary>
        private async Task FetchAllTabChartsAsync(bool loadMore)
        {
            if (_fetchAllTabChartIsBusy) { return; }

            try
            {
                // Offline, the tab is emptied instead of requested; this return comes before the
                // busy flag is set, and finally still clears the refreshing flag.
                if (IsOffline) { AllCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>(); return; }

                _fetchAllTabChartIsBusy = true;

                _allTotalPages = loadMore ? _allTotalPages : int.MaxValue;
                _allCurrentPage = loadMore ? _allCurrentPage + 1 : 1;

                // Past the last page nothing is requested; the counter keeps its raised value, so
                // later fetch-more calls also stop here until a reset.
                if (_allCurrentPage > _allTotalPages)
                {
                    return;
                }

                App.Logger().Trace($"Fetch page {_allCurrentPage} of {_allTotalPages} all tab charts for library {_searchText}");

                var chartResult = await _dralalioService.GetLibrarySongsAsync(_searchText, _allCurrentPage, searchOrder: SearchOrder.DateAdded, filter: LibraryFilterType.All);

                if (chartResult.IsSuccess)
                {
                    var newCharts = chartResult.Payload;

                    if (loadMore)
                    {
                        foreach (var song in newCharts)
                        {
                            AllCharts.Add(song);
                        }
                    }
                    else
                    {
                        // A new collection is assigned instead of clearing the old one, so the
                        // setter raises AllCharts and ShowEmptyView.
                        AllCharts = newCharts.AsObservableCollection();
                    }

                    // The service's page number and total replace the local values, so the next
                    // fetch-more continues from what the service returned.
                    _allCurrentPage = chartResult.PageNumber;
                    _allTotalPages = chartResult.TotalPages;
                }
                else if (loadMore)
                {
                    // Undoes the increment so the next fetch-more retries the same page; a failed
                    // reset keeps the old list, with page 1 and an unbounded total.
                    _allCurrentPage--;
                }
            }
            finally
            {
                IsAllChartsRefreshing = false;
                _fetchAllTabChartIsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same paging scheme as the all-songs tab, using the cloud filter.
        /// </summary>
        private async Task FetchCloudChartsAsync(bool loadMore)
        {
            if (_fetchCloudChartsIsBusy) { return; }

            try
            {
                // Here, unlike the other two tabs, the busy flag is set before the offline check,
                // so an offline call also holds the guard until finally.
                _fetchCloudChartsIsBusy = true;

                if (IsOffline) { CloudCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>(); return; }

                _cloudTotalPages = loadMore ? _cloudTotalPages : int.MaxValue;
                _cloudCurrentPage = loadMore ? _cloudCurrentPage + 1 : 1;

                if (_cloudCurrentPage > _cloudTotalPages)
                {
                    return;
                }

                App.Logger().Trace($"Fetch page {_cloudCurrentPage} of {_cloudTotalPages} cloud charts for library {_searchText}");

                var cloudChartListResult = await _dralalioService.GetLibrarySongsAsync(_searchText, _cloudCurrentPage, searchOrder: SearchOrder.DateAdded, filter: LibraryFilterType.Cloud);

                if (cloudChartListResult.IsSuccess)
                {
                    var newCharts = cloudChartListResult.Payload;

                    if (loadMore)
                    {
                        foreach (var song in newCharts)
                        {
                            CloudCharts.Add(song);
                        }
                    }
                    else
                    {
                        CloudCharts = newCharts.AsObservableCollection();
                    }

                    _cloudCurrentPage = cloudChartListResult.PageNumber;
                    _cloudTotalPages = cloudChartListResult.TotalPages;
                }
                else if (loadMore)
                {
                    _cloudCurrentPage--;
                }
            }
            finally
            {
                IsCloudChartsRefreshing = false;
                _fetchCloudChartsIsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same paging scheme with the purchased filter; as in the all-songs tab, the
        /// offline check comes before the busy flag.
        /// </summary>
        private async Task FetchPurchasedChartsAsync(bool loadMore)
        {
            if (_fetchAllPurchasedChartsIsBusy) { return; }

            try
            {
                if (IsOffline) { PurchasedCharts = new System.Collections.ObjectModel.ObservableCollection<LibrarySong>(); return; }

                _fetchAllPurchasedChartsIsBusy = true;

                _purchasedTotalPages = loadMore ? _purchasedTotalPages : int.MaxValue;
                _purchasedCurrentPage = loadMore ? _purchasedCurrentPage + 1 : 1;

                if (_purchasedCurrentPage > _purchasedTotalPages)
                {
                    return;
                }

                App.Logger().Trace($"Fetch page {_purchasedCurrentPage} of {_purchasedTotalPages} purchased charts for library {_searchText}");

                var purchasedChartListResult = await _dralalioService.GetLibrarySongsAsync(_searchText, _purchasedCurrentPage, searchOrder: SearchOrder.DateAdded, filter: LibraryFilterType.Purchased);

                if (purchasedChartListResult.IsSuccess)
                {
                    var newCharts = purchasedChartListResult.Payload;

                    if (loadMore)
                    {
                        foreach (var song in newCharts)
                        {
                            PurchasedCharts.Add(song);
                        }
                    }
                    else
                    {
                        PurchasedCharts = newCharts.AsObservableCollection();
                    }

                    _purchasedCurrentPage = purchasedChartListResult.PageNumber;
                    _purchasedTotalPages = purchasedChartListResult.TotalPages;
                }
                else if (loadMore)
                {
                    _purchasedCurrentPage--;
                }
            }
            finally
            {
                IsPurchasedChartsRefreshing = false;
                _fetchAllPurchasedChartsIsBusy = false;
            }
        }

        /// <summary>
        /// Each fetch-more command extends only its own tab by one page.
        /// </summary>
        private async void FetchMorePurchasedRecords()
        {
            await FetchPurchasedChartsAsync(true);
        }

        private async void FetchMoreCloudRecords()
        {
            await FetchCloudChartsAsync(true);
        }

        private async void FetchMoreAllRecords()
        {
            await FetchAllTabChartsAsync(true);
        }

        /// <summary>
        /// Preview is allowed only while no song is selected; PreviewChart sets the flag and
        /// InitializeAsync clears it.
        /// </summary>
        private bool PreviewChartCanExecute(LibrarySong song)
        {
            return !_isSongSelected;
        }

        /// <summary>
        /// After the base handling all three tabs are reset; each async void call runs until its
        /// first pending await before the next one starts, and when offline each call just empties
        /// its list.
        /// </summary>
        protected override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();
            RefreshAllCharts();
            RefreshCloudCharts();
            RefreshPurchasedCharts();
        }

        /// <summary>
        /// Offline, a dialog is shown and no navigation happens; a null song is ignored.
        /// </summary>
        private async void PreviewChart(LibrarySong song)
        {
            if (IsOffline)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineChartMessageText, AppResources.InternetRequiredTitleText);
                return;
            }

            if (song != null)
            {
                _isSongSelected = true;
                // Albums are previewed by the song's ID and other content by its ChartLanguageID;
                // the song ID is still passed separately for the placeholder.
                var chartID = song.ContentType == ChartContentType.Album ? song.ID : song.ChartLanguageID;
                PreviewChart(chartID, 0, song.ContentType, song.ShowPlaceholder, song.ImageUrlFull, song.ID);
            }
        }

        /// <summary>
        /// Packs the preview values into navigation arguments and navigates to the chartPreview
        /// route.
        /// </summary>
        private async void PreviewChart(int chartID, int version, ChartContentType contentType, bool isPlaceholder, string placeholderAlbumUrl, int placeholderSongID)
        {
            var args = new ChartPreviewPageNavigationArgs(chartID, version, contentType, isPlaceholder, placeholderAlbumUrl, placeholderSongID).ToNavigationArgs();
            await FormsApp.Navigation.NavigateToAsync("chartPreview", args);
        }

        /// <summary>
        /// Only sends a request message; this view model changes none of its lists here.
        /// </summary>
        private void AddToSetlist(LibrarySong song)
        {
            App.Messenger.Send(new AddSongToSetlistRequestMessage(song));
        }

        /// <summary>
        /// True only after the first full fetch and only for the tab shown, when its list is empty
        /// and it is not refreshing. Example: on the purchased tab (index 1), with zero purchased
        /// songs and no refresh running, it is true even if the other tabs hold songs.
        /// </summary>
        private bool ResolveShowEmptyView()
        {
            return _hasFetchedRecords &&
                  ((ShowAllCharts && AllCharts.Count == 0 && !IsAllChartsRefreshing) ||
                   (ShowPurchasedCharts && PurchasedCharts.Count == 0 && !IsPurchasedChartsRefreshing) ||
                   (ShowCloudCharts && CloudCharts.Count == 0 && !IsCloudChartsRefreshing));
        }

        /// <summary>
        /// Dropping the lists makes the next InitializeAsync find no charts and set
        /// OverrideInitializeCheck; the lists stay null until a reset fetch assigns new ones.
        /// </summary>
        private void HandleLoggedInMessage(LoggedInMessage message)
        {
            AllCharts = null;
            PurchasedCharts = null;
            CloudCharts = null;
        }

        /// <summary>
        /// Clears the inherited SearchText property, which is separate from the _searchText field
        /// used for paging.
        /// </summary>
        private void HandleLoggedOutMessage(LoggedOutMessage message) => SearchText = null;
        #endregion
    }
}
