/*
 * Drives the set-list builder screen, where three tabs (all songs, library charts, cloud charts)
 * each keep their own collection, page counters, busy flag and refreshing flag, and one search
 * text feeds all three. FetchRecordsAsync reloads every tab from page one. The refresh and
 * fetch-more commands reload or extend a single tab through that tab's fetch method. Preview
 * commands open the chart preview page, and add commands send a song to the current set list
 * through the set-list builder service, then briefly show a per-song added state. ShowEmptyView is
 * computed from the selected tab and is re-raised by every setter that can change it.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.Services;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Setters are written out by hand so that a change to a collection, a refresh flag or the tab
    /// index also raises ShowEmptyView and, for the tab, the three Show flags.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SetlistBuilderViewModel : BrowseViewModelBase, ISetlistBuilderViewModel
    {
        private readonly IDralalioService _dralalioService;
        private readonly ISetlistBuilderService _setlistBuilderService;
        /// <summary>
        /// Search text stored at the start of FetchRecordsAsync; the cloud and library fetches and
        /// the trace messages read it.
        /// </summary>
        private string _searchText;
        private int _selectedTabIndex;
        /// <summary>
        /// Current pages count from 1. A reload sets a tab's page to 1 and a fetch-more adds one;
        /// after a successful reply, the page and total the service reports overwrite both
        /// counters.
        /// </summary>
        private int _allCurrentPage;
        private int _cloudCurrentPage;
        private int _libraryCurrentPage;
        /// <summary>
        /// Each reload starts its tab's total at int.MaxValue, so the page-1 check always passes
        /// before the real total is known.
        /// </summary>
        private int _allTotalPages;
        private int _cloudTotalPages;
        private int _libraryTotalPages;
        /// <summary>
        /// Bound lists for the three tabs. A reload assigns a new instance and a fetch-more appends
        /// to the current one.
        /// </summary>
        private ObservableCollection<SetlistBuilderSong> _allSongs;
        private ObservableCollection<SetlistBuilderLibrarySong> _cloudCharts;
        private ObservableCollection<SetlistBuilderLibrarySong> _libraryCharts;
        /// <summary>
        /// Bound refresh indicators. Each fetch clears its own flag when it finishes, and
        /// ShowEmptyView never reports a tab as empty while that tab's flag is true.
        /// </summary>
        private bool _isAllSongsRefreshing;
        private bool _isCloudChartsRefreshing;
        private bool _isLibraryChartsRefreshing;
        /// <summary>
        /// Re-entrancy guards: while a tab's flag is true, any further fetch for that tab returns
        /// at once, so overlapping refresh and fetch-more calls are dropped rather than queued.
        /// </summary>
        private bool _fetchAllTabChartIsBusy;
        private bool _fetchCloudChartsIsBusy;
        private bool _fetchAllLibraryChartsIsBusy;
        /// <summary>
        /// Becomes true after the first InitializeAsync completes. Until then ShowEmptyView is
        /// always false, and data is cleared only while it is still false.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// The close and add commands await their async methods inside lambdas; the refresh and
        /// fetch-more commands point at async void wrappers around the per-tab fetch methods.
        /// </summary>
        public SetlistBuilderViewModel(IDralalioService dralalioService, ISetlistBuilderService setlistBuilderService)
        {
            _dralalioService = dralalioService;
            _setlistBuilderService = setlistBuilderService;

            CloseCommand = new RelayCommand(async () => await CloseAsync());
            PreviewSongCommand = new RelayCommand<Song>(PreviewSong);
            AddSongToSetlistCommand = new RelayCommand<SetlistBuilderSong>(async song => await AddSongToSetlistAsync(song));
            PreviewLibrarySongCommand = new RelayCommand<LibrarySong>(PreviewLibrarySong);
            AddLibrarySongToSetlistCommand = new RelayCommand<SetlistBuilderLibrarySong>(async song => await AddLibrarySongToSetlistAsync(song));
            RefreshAllSongsCommand = new RelayCommand(RefreshAllSongs);
            RefreshLibraryChartsCommand = new RelayCommand(RefreshLibraryCharts);
            RefreshCloudChartsCommand = new RelayCommand(RefreshCloudCharts);
            FetchMoreAllRecordsCommand = new RelayCommand(FetchMoreAllRecords);
            FetchMoreCloudRecordsCommand = new RelayCommand(FetchMoreCloudRecords);
            FetchMoreLibraryRecordsCommand = new RelayCommand(FetchMoreLibraryRecords);

            // The option order All, Library, Cloud matches tab indexes 0, 1 and 2 used by
            // ShowAllSongs, ShowLibraryCharts and ShowCloudCharts; All starts selected to match
            // the first tab.
            SetlistBuilderFilterOptions = new List<ISelectableOption> { 
                new SelectableOption { Title = AppResources.AllText, IsSelected = true },
                new SelectableOption { Title = AppResources.LibraryText },
                new SelectableOption { Title = AppResources.CloudText }
            };

            // Paired with the Unregister call in Dispose.
            MessengerInstance.Register<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);

            // The field already defaults to 0, so the setter returns at its equality check and
            // raises no notifications here.
            SelectedTabIndex = 0;
        }

        // *** Properties ***
        public Setlist Setlist => App.CurrentSetlist;

        // *** Commands ***
        public ICommand CloseCommand { get; }
        public ICommand PreviewLibrarySongCommand { get; }
        public ICommand AddLibrarySongToSetlistCommand { get; }
        public ICommand PreviewSongCommand { get; }
        public ICommand AddSongToSetlistCommand { get; }
        public ICommand RefreshAllSongsCommand { get; }
        public ICommand RefreshLibraryChartsCommand { get; }
        public ICommand RefreshCloudChartsCommand { get; }
        public ICommand FetchMoreAllRecordsCommand { get; }
        public ICommand FetchMoreCloudRecordsCommand { get; }
        public ICommand FetchMoreLibraryRecordsCommand { get; }

        /// <summary>
        /// ObservableCollection uses reference equality, so this fires only when a new instance is
        /// assigned. Items appended later reach the view through the collection's own change events
        /// and do not re-raise ShowEmptyView.
        /// </summary>
        public ObservableCollection<SetlistBuilderSong> AllSongs
        {
            get { return _allSongs; }
            private set
            {
                if (Equals(_allSongs, value))
                    return;

                _allSongs = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(AllSongs));
            }
        }

        public ObservableCollection<SetlistBuilderLibrarySong> CloudCharts
        {
            get { return _cloudCharts; }
            private set
            {
                if (Equals(_cloudCharts, value))
                    return;

                _cloudCharts = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(CloudCharts));
            }
        }

        public ObservableCollection<SetlistBuilderLibrarySong> LibraryCharts
        {
            get { return _libraryCharts; }
            private set
            {
                if (Equals(_libraryCharts, value))
                    return;

                _libraryCharts = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(LibraryCharts));
            }
        }

        /// <summary>
        /// A change here can flip ShowEmptyView, because a tab is shown as empty only when it is
        /// not refreshing.
        /// </summary>
        public bool IsAllSongsRefreshing
        {
            get { return _isAllSongsRefreshing; }
            set
            {
                if (_isAllSongsRefreshing == value)
                    return;

                _isAllSongsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(IsAllSongsRefreshing));
            }
        }

        public bool IsCloudChartsRefreshing
        {
            get { return _isCloudChartsRefreshing; }
            set
            {
                if (_isCloudChartsRefreshing == value)
                    return;

                _isCloudChartsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(IsCloudChartsRefreshing));
            }
        }

        public bool IsLibraryChartsRefreshing
        {
            get { return _isLibraryChartsRefreshing; }
            set
            {
                if (_isLibraryChartsRefreshing == value)
                    return;

                _isLibraryChartsRefreshing = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(IsLibraryChartsRefreshing));
            }
        }

        /// <summary>
        /// Busy flags notify only themselves and play no part in ShowEmptyView.
        /// </summary>
        public bool FetchAllTabChartIsBusy
        {
            get { return _fetchAllTabChartIsBusy; }
            set
            {
                if (_fetchAllTabChartIsBusy == value)
                    return;

                _fetchAllTabChartIsBusy = value;
                RaisePropertyChanged(nameof(FetchAllTabChartIsBusy));
            }
        }

        public bool FetchCloudChartsIsBusy
        {
            get { return _fetchCloudChartsIsBusy; }
            set
            {
                if (_fetchCloudChartsIsBusy == value)
                    return;

                _fetchCloudChartsIsBusy = value;
                RaisePropertyChanged(nameof(FetchCloudChartsIsBusy));
            }
        }

        public bool FetchAllLibraryChartsIsBusy
        {
            get { return _fetchAllLibraryChartsIsBusy; }
            set
            {
                if (_fetchAllLibraryChartsIsBusy == value)
                    return;

                _fetchAllLibraryChartsIsBusy = value;
                RaisePropertyChanged(nameof(FetchAllLibraryChartsIsBusy));
            }
        }

        public List<ISelectableOption> SetlistBuilderFilterOptions { get; }

        /// <summary>
        /// Switching tab changes which collection and refresh flag ShowEmptyView checks, so it and
        /// all three Show flags are re-raised; for example, going from 0 to 2 turns ShowAllSongs
        /// false and ShowCloudCharts true.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
                RaisePropertyChanged(nameof(SelectedTabIndex));
                RaisePropertyChanged(nameof(ShowAllSongs));
                RaisePropertyChanged(nameof(ShowLibraryCharts));
                RaisePropertyChanged(nameof(ShowCloudCharts));
            }
        }

        public bool ShowAllSongs => SelectedTabIndex == 0;
        public bool ShowLibraryCharts => SelectedTabIndex == 1;
        public bool ShowCloudCharts => SelectedTabIndex == 2;
        /// <summary>
        /// Recomputed on every read with no backing field, so the view sees a new value only when
        /// one of the setters above raises it.
        /// </summary>
        public bool ShowEmptyView => ResolveShowEmptyView();

        /// <summary>
        /// ClearData runs only on the first call, so coming back to an already initialized screen
        /// keeps the loaded lists; the flag is set only after the base initialization completes.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            if (!_isInitialized)
            {
                ClearData();
            }

            await base.InitializeAsync(args);

            _isInitialized = true;
        }

        /// <summary>
        /// Unregistering stops the messenger from calling back into a disposed view model.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MessengerInstance.Unregister<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
        }

        /// <summary>
        /// Stores the search text, then reloads all three tabs from page one (library, then cloud,
        /// then all songs), each awaited in turn. The loadMore argument is not passed on, so every
        /// tab is reset.
        /// </summary>
        protected override async Task FetchRecordsAsync(string searchText = null, bool loadMore = true)
        {
            _searchText = searchText;

            await FetchLibraryChartsAsync(false);
            await FetchCloudChartsAsync(false);
            await FetchAllTabChartsAsync(false);
        }

        /// <summary>
        /// Empties the existing collections in place rather than replacing them, so the collection
        /// setters raise nothing here; the ?. skips any tab that has not been loaded yet.
        /// </summary>
        private void ClearData()
        {
            AllSongs?.Clear();
            LibraryCharts?.Clear();
            CloudCharts?.Clear();
            SearchText = null;
        }

        /// <summary>
        /// Pull-to-refresh handlers: each reloads only its own tab, from page one.
        /// </summary>
        private async void RefreshAllSongs()
        {
            await FetchAllTabChartsAsync(false);
        }

        private async void RefreshCloudCharts()
        {
            await FetchCloudChartsAsync(false);
        }

        private async void RefreshLibraryCharts()
        {
            await FetchLibraryChartsAsync(false);
        }

        /// <summary>
        /// Loads one page of all-song results sorted by name. A reload (loadMore false) starts at
        /// page 1 with an unknown total and replaces AllSongs, while a fetch-more asks for the next
        /// page and appends. Example: after a reply of page 3 of 3, a fetch-more moves to page 4,
        /// fails the page check, makes no request and leaves the list as it is.
        /// </summary>
        private async Task FetchAllTabChartsAsync(bool loadMore)
        {
            // Returns without touching the refresh flag, which the fetch already running will
            // clear.
            if (FetchAllTabChartIsBusy)
            {
                return;
            }

            // The finally block clears the busy and refreshing flags even when the service call
            // throws, so the tab is not left locked.
            try
            {
                FetchAllTabChartIsBusy = true;

                _allTotalPages = loadMore ? _allTotalPages : int.MaxValue;
                _allCurrentPage = loadMore ? _allCurrentPage + 1 : 1;

                if (_allCurrentPage <= _allTotalPages)
                {
                    App.Logger().Trace($"Fetch page {_allCurrentPage} of {_allTotalPages} all tab charts for SetlistBuilder {_searchText}");
                    var chartResult = await _dralalioService.GetSongsAsync(SearchText, _allCurrentPage, SearchOrder.Alphabetical, false);

                    // A failed result leaves the list and the last reported total untouched.
                    if (chartResult.IsSuccess)
                    {
                        var newCharts = chartResult.Payload;

                        if (loadMore)
                        {
                            foreach (var song in newCharts)
                            {
                                AllSongs.Add(SetlistBuilderSong.FromSong(song));
                            }
                        }
                        else
                        {
                            // Builds the whole list first and assigns it once, so the view gets a
                            // single replace notification instead of one per song.
                            var slbSongs = new List<SetlistBuilderSong>();
                            foreach (var song in newCharts)
                            {
                                slbSongs.Add(SetlistBuilderSong.FromSong(song));
                            }

                            AllSongs = slbSongs.AsObservableCollection();
                        }

                        // The page and total from the service replace the local values, and the
                        // next fetch-more counts on from them.
                        _allCurrentPage = chartResult.PageNumber;
                        _allTotalPages = chartResult.TotalPages;
                    }
                    else if (loadMore)
                    {
                        _allCurrentPage--;
                    }
                }
            }
            finally
            {
                IsAllSongsRefreshing = false;
                FetchAllTabChartIsBusy = false;
            }
        }

        /// <summary>
        /// Same paging scheme as the all-songs fetch, for library songs filtered to Dralalio and
        /// sorted by popularity, stored in CloudCharts.
        /// </summary>
        private async Task FetchCloudChartsAsync(bool loadMore)
        {
            if (FetchCloudChartsIsBusy)
            {
                return;
            }

            try
            {
                FetchCloudChartsIsBusy = true;

                _cloudTotalPages = loadMore ? _cloudTotalPages : int.MaxValue;
                _cloudCurrentPage = loadMore ? _cloudCurrentPage + 1 : 1;

                if (_cloudCurrentPage <= _cloudTotalPages)
                {
                    App.Logger().Trace($"Fetch page {_cloudCurrentPage} of {_cloudTotalPages} cloud charts for SetlistBuilder {_searchText}");
                    var cloudChartListResult = await _dralalioService.GetLibrarySongsAsync(_searchText, _cloudCurrentPage, SearchOrder.Popularity, LibraryFilterType.Cloud);

                    if (cloudChartListResult.IsSuccess)
                    {
                        var newCharts = cloudChartListResult.Payload;

                        if (loadMore)
                        {
                            foreach (var song in newCharts)
                            {
                                CloudCharts.Add(SetlistBuilderLibrarySong.FromLibrarySong(song));
                            }
                        }
                        else
                        {
                            var slbSongs = new List<SetlistBuilderLibrarySong>();
                            foreach (var song in newCharts)
                            {
                                slbSongs.Add(SetlistBuilderLibrarySong.FromLibrarySong(song));
                            }

                            CloudCharts = slbSongs.AsObservableCollection();
                        }

                        _cloudCurrentPage = cloudChartListResult.PageNumber;
                        _cloudTotalPages = cloudChartListResult.TotalPages;
                    }
                    else if (loadMore)
                    {
                        _cloudCurrentPage--;
                    }
                }
            }
            finally
            {
                IsCloudChartsRefreshing = false;
                FetchCloudChartsIsBusy = false;
            }
        }

        /// <summary>
        /// Same paging scheme again, with the Library filter, filling LibraryCharts.
        /// </summary>
        private async Task FetchLibraryChartsAsync(bool loadMore)
        {
            if (FetchAllLibraryChartsIsBusy)
            {
                return;
            }

            try
            {
                FetchAllLibraryChartsIsBusy = true;

                _libraryTotalPages = loadMore ? _libraryTotalPages : int.MaxValue;
                _libraryCurrentPage = loadMore ? _libraryCurrentPage + 1 : 1;

                if (_libraryCurrentPage <= _libraryTotalPages)
                {
                    App.Logger().Trace($"Fetch page {_libraryCurrentPage} of {_libraryTotalPages} library charts for SetlistBuilder {_searchText}");
                    var libraryChartListResult = await _dralalioService.GetLibrarySongsAsync(_searchText, _libraryCurrentPage, SearchOrder.Popularity, LibraryFilterType.Purchased);

                    if (libraryChartListResult.IsSuccess)
                    {
                        var newCharts = libraryChartListResult.Payload;

                        if (loadMore)
                        {
                            foreach (var song in newCharts)
                            {
                                LibraryCharts.Add(SetlistBuilderLibrarySong.FromLibrarySong(song));
                            }
                        }
                        else
                        {
                            var slbSongs = new List<SetlistBuilderLibrarySong>();
                            foreach (var song in newCharts)
                            {
                                slbSongs.Add(SetlistBuilderLibrarySong.FromLibrarySong(song));
                            }

                            LibraryCharts = slbSongs.AsObservableCollection();
                        }

                        _libraryCurrentPage = libraryChartListResult.PageNumber;
                        _libraryTotalPages = libraryChartListResult.TotalPages;
                    }
                    else if (loadMore)
                    {
                        _libraryCurrentPage--;
                    }
                }
            }
            finally
            {
                IsLibraryChartsRefreshing = false;
                FetchAllLibraryChartsIsBusy = false;
            }
        }

        /// <summary>
        /// Infinite-scroll handlers: each asks its tab for the next page, and the busy guard drops
        /// calls that arrive while a page is still loading.
        /// </summary>
        private async void FetchMoreLibraryRecords()
        {
            await FetchLibraryChartsAsync(true);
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
        /// Null is ignored. A song that cannot be added to a set list is previewed as blocked,
        /// which PreviewChart also turns into a placeholder preview.
        /// </summary>
        private void PreviewSong(Song song)
        {
            if (song != null)
            {
                var selectedChartLanguageId = song.DefaultSongChartLanguageID();
                PreviewChart(selectedChartLanguageId, song.ID, 0, ChartContentType.DralalioChart, song.ShowPlaceholder, song.ImageUrlFull, !song.CanAddToSetlist);
            }
        }

        private void PreviewLibrarySong(LibrarySong song)
        {
            if (song != null)
            {
                // Lessons are previewed by the song ID itself, and other content by the song's
                // chart language ID. Library songs are never marked blocked here.
                var selectedChartLanguageId = song.ContentType == ChartContentType.Lesson ? song.ID : song.ChartLanguageID;
                PreviewChart(selectedChartLanguageId, song.ID, 0, song.ContentType, song.ShowPlaceholder, song.ImageUrlFull, false);
            }
        }

        /// <summary>
        /// Example: contentBlocked true with isPlaceholder false gives a placeholder preview, while
        /// contentBlocked false passes isPlaceholder through unchanged. Both callers pass version
        /// 0.
        /// </summary>
        private async void PreviewChart(int chartID, int songID, int version, ChartContentType contentType, bool isPlaceholder, string placeholderAlbumUrl, bool contentBlocked)
        {
            isPlaceholder = contentBlocked ? true : isPlaceholder;

            var navArgs = new ChartPreviewPageNavigationArgs(chartID, version, contentType, isPlaceholder, placeholderAlbumUrl, songID, true, contentBlocked)
                .ToNavigationArgs();

            // Navigates by the route name chartPreview with the argument dictionary built above.
            await FormsApp.Navigation.NavigateToAsync("chartPreview", navArgs);
        }

        /// <summary>
        /// For a demo set list the user only sees a dialog and nothing is sent. Otherwise the song
        /// is marked as in progress and built into a set-list song from its default language's
        /// chart language ID and ID plus its original key. It is then passed to the service call
        /// that also applies content holdback filtering, and the call's result becomes the added
        /// flag.
        /// </summary>
        private async Task AddSongToSetlistAsync(SetlistBuilderSong song)
        {
            if (Setlist.IsDemoSetlist)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(
                        AppResources.DemoModeAddingSongsMessageText,
                        AppResources.DemoModeAddingSongsText,
                        AppResources.GotItText);

                return;
            }

            song.IsBeingAddedToSetlist = true;

            var defaultLanguage = song.Languages.DefaultSongLanguage();
            var setlistSong = song.AsSetlistSong(defaultLanguage.ChartLanguageID, song.OriginalKeyID, defaultLanguage.ID);
            var success = await _setlistBuilderService.TryFilterContentHoldbackAndAddSongToSetlistAsync(setlistSong, Setlist.ID);

            song.IsAddedToSetlist = success;
            song.IsBeingAddedToSetlist = false;

            // Re-raising Setlist makes bindings read App.CurrentSetlist again after the add.
            RaisePropertyChanged(nameof(Setlist));

            // Reset the last added icon and reset
            Task.Run(async () =>
            {
                // The delay task is not awaited, so the method returns at once and a successful
                // add shows the added state for about one second.
                await Task.Delay(1000);

                song.IsAddedToSetlist = false;
            });
        }

        /// <summary>
        /// Library variant with the same demo check and progress and added flags. Here the song
        /// converts itself with no language or key arguments and goes through the plain add call,
        /// without the holdback filtering step.
        /// </summary>
        private async Task AddLibrarySongToSetlistAsync(SetlistBuilderLibrarySong song)
        {
            if (Setlist.IsDemoSetlist)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(
                        AppResources.DemoModeAddingSongsMessageText,
                        AppResources.DemoModeAddingSongsText,
                        AppResources.GotItText);

                return;
            }

            song.IsBeingAddedToSetlist = true;

            var setlistSong = song.AsSetlistSong();
            var success = await _setlistBuilderService.TryAddSongToSetlistAsync(setlistSong, Setlist.ID);

            song.IsAddedToSetlist = success;
            song.IsBeingAddedToSetlist = false;

            RaisePropertyChanged(nameof(Setlist));

            // Reset the last added icon and reset
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                
                song.IsAddedToSetlist = false;
            });
        }

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(true);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is three per-tab clauses. For example, on tab
        /// 1 with an empty LibraryCharts that is not refreshing the result is true, and
        /// short-circuiting means the other tabs' lists are never read.
        /// </summary>
        private bool ResolveShowEmptyView()
        {
#pragma warning disable S1066
            return _isInitialized
                && (ShowAllSongs
                    && (AllSongs?.Count ?? 0) == 0
                    && !IsAllSongsRefreshing
                    || ShowLibraryCharts
                    && (LibraryCharts?.Count ?? 0) == 0
                    && !IsLibraryChartsRefreshing
                    || ShowCloudCharts
                    && (CloudCharts?.Count ?? 0) == 0
                    && !IsCloudChartsRefreshing);
#pragma warning restore S1066
        }

        /// <summary>
        /// Only re-raises Setlist so the view reads App.CurrentSetlist again; the message contents
        /// are not used.
        /// </summary>
        private void HandleSetlistUpdatedMessage(SetlistUpdatedMessage message)
        {
            RaisePropertyChanged(nameof(Setlist));
        }
    }
}
