/*
 * Runs the setlist chart screen. It loads a setlist, or the demo setlist, from the setlist service
 * and turns each song into a SetlistChart, then into a measured chart. Once the view reports its
 * container height, it lays all measured charts out as one flat list of chart pages for the
 * carousel. CurrentChartIndex indexes Setlist.Songs, SetlistCharts and MeasuredCharts in step.
 * AllChartsPagePosition indexes ChartPages, and UpdateChartPagePosition keeps the two aligned
 * through each page's ChartIndex. Playback sync events and messenger messages select songs, run a
 * five-second auto-update countdown and trigger rebuilds. A one-slot semaphore keeps
 * chart-settings updates and arrangement-section updates from interleaving.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.Utility;
using GalaSoft.MvvmLight.Command;
using PanCardView.EventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Adds the setlist-specific behaviour to ChartViewModelBase: several charts side by side,
    /// navigation between songs, playback sync with another device, and per-song keys, languages
    /// and arrangements stored on each SetlistSong.
    /// </summary>
    public class SetlistViewModel : ChartViewModelBase, ISetlistViewModel
    {
        #region private fields

        private readonly ISetlistService _setlistService;
        private readonly IPlaybackSyncService _syncService;
        private readonly IUserNotificationFlagService _userNotificationFlagService;
        private readonly IChartPreferencesViewModel _chartPreferencesViewModel;

        private const UserNotification GUIDE_CUE_WARNING_NOTIFICATION = UserNotification.RMixGuideCuesWarning;

        /// <summary>
        /// Remembered by UpdateActiveChart, so that each later chart change reapplies the same
        /// visibility to whichever measured chart has become current.
        /// </summary>
        private bool _pageIsActive;
        /// <summary>
        /// Backing value for AllChartsPagePosition. It is a page index across the pages of every
        /// chart, not a chart index.
        /// </summary>
        private int _allChartsPagePosition;
        private bool _initialized;
        /// <summary>
        /// Height last passed to SetSetlistPagesAsync. While it is still 0, meaning no layout has
        /// happened yet, ReplaceSetlistChartAsync does nothing.
        /// </summary>
        private double _currentChartContainerHeight;
        /// <summary>
        /// Created by CheckIfActiveSetlistShouldAutoUpdate and ticking once per second. It is set
        /// back to null by DisposeSetlistCountdownTimer, and its Elapsed handler uses that null to
        /// ignore late ticks.
        /// </summary>
        private System.Timers.Timer _setlistUpdateTimer;
        /// <summary>
        /// Seconds left before the automatic setlist update. It starts at 5 and the update runs
        /// when a tick brings it to 0.
        /// </summary>
        private int _setlistUpdateCountdown;
        /// <summary>
        /// Allows one holder at a time, so OnChartSettingsUpdated and
        /// HandleArrangementSectionsUpdatedMessage cannot both replace the current chart and its
        /// pages at once.
        /// </summary>
        private SemaphoreSlim _chartSettingsUpdateMutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// True only while the annotations toolbar has been closed automatically because a
        /// placeholder chart became current. The toolbar is reopened when a real chart is shown
        /// again.
        /// </summary>
        private bool _hidingAnnotations = false;
        /// <summary>
        /// Set once the auto-update countdown has run out, and passed to
        /// ChartSettingsViewModel.InitializeAsync on every later chart selection.
        /// </summary>
        private bool _updateAvailable;
        /// <summary>
        /// Setlist song to return to after arrangement editing in paging layout. Zero means there
        /// is none.
        /// </summary>
        private int _previousSetlistSongID;
        /// <summary>
        /// Set when the user cancels the countdown, which also stops sync. The next successful
        /// UpdateSetlistAsync then turns sync back on.
        /// </summary>
        private bool _shouldUpdateAndSync = false;
        /// <summary>
        /// Marks the next chart change as caused by playback sync or the first page build, not by a
        /// user swipe. UpdateCurrentChartInfoFromIndexAsync then leaves sync running, and it clears
        /// the flag on every call.
        /// </summary>
        private bool _syncIsUpdatingChart;
        /// <summary>
        /// Setlist song whose first page the carousel should show after the pages are rebuilt. Page
        /// indices shift during a rebuild, so the song ID is stored instead of the index.
        /// </summary>
        private int _moveToSetlistSongID;
        /// <summary>
        /// Set before pages are rebuilt, and cleared on the main thread once SetSetlistPagesAsync
        /// has moved the carousel back to _moveToSetlistSongID.
        /// </summary>
        private bool _moveToPageAfterLayout = false;
        #endregion

        /// <summary>
        /// Every event and messenger subscription made here is removed again in Dispose, so any new
        /// subscription needs a matching removal there.
        /// </summary>
        public SetlistViewModel(ISetlistService setlistService, IChartService chartService, IPlaybackSyncService syncService, IUserNotificationFlagService userNotificationFlagService, IChartPreferencesViewModel chartPreferencesViewModel) : base(chartService)
        {
            _setlistService = setlistService;
            _userNotificationFlagService = userNotificationFlagService;
            _chartPreferencesViewModel = chartPreferencesViewModel;
            _syncService = syncService;
            _syncService.ConnectivityChanged += SyncService_ConnectivityOrSetlistChanged;
            _syncService.SetlistChanged += SyncService_ConnectivityOrSetlistChanged;
            _syncService.IsActiveChanged += SyncService_IsActiveChanged;
            ChartSettingsViewModel.SelectedChartSelectionDeleted += ChartSettingsViewModel_SelectedChartSelectionDeleted;

            App.Messenger.Register<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
            App.Messenger.Register<CheckForChartUpdatesMessage>(this, HandleCheckForChartUpdatesMessage);
            App.Messenger.Register<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);
            App.Messenger.Register<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
            App.Messenger.Register<PlaybackSyncSetlistSongSelectedMessage>(this, HandlePlaybackSyncSetlistSongSelectedMessage);
            App.Messenger.Register<SetlistPageMessage>(this, HandleSetlistPageMessage);
            App.Messenger.Register<ArrangementSectionsUpdatedMessage>(this, HandleArrangementSectionsUpdatedMessage);
            App.Messenger.Register<ArrangementUpdatedMessage>(this, HandleArrangementUpdatedMessage);

            ToggleSetlistSongsMenuCommand = new RelayCommand(ToggleSetlistSongsMenu);
            // The RelayCommand lambdas are async and nothing awaits them, so each command returns
            // to the caller as soon as its task hits its first await.
            ViewSetlistSongCommand = new RelayCommand<SetlistSong>(async (setListSong) => await ViewSetlistSongAsync(setListSong));
            ClosePopoversCommand = new RelayCommand(ClosePopovers);
            UnlockChartCommand = new RelayCommand(UnlockChart);
            SyncToPlaybackCommand = new RelayCommand(SyncToPlayback);
            OpenPlaybackSyncSettingsCommand = new RelayCommand(async () => await OpenPlaybackSyncSettingsAsync());
            UpdateSetlistCommand = new RelayCommand(async () => await UpdateSetlistAsync());
            CancelSetlistUpdateCountdownCommand = new RelayCommand(CancelSetlistUpdateCountdown);
            // Bound to the carousel's item-appeared event. It hands the appeared page index to
            // UpdateChartPagePosition, which also moves CurrentChartIndex when the page belongs to
            // another chart.
            UpdateAllChartPagePositionCommand = new RelayCommand<ItemAppearedEventArgs>(OnCarouselItemAppeared);
            HideGuideCueWarningCommand = new RelayCommand(async () => await HideGuideCueWarningAsync());
            SaveSetlistCommand = new RelayCommand(async () => await SaveSetlistAsync());
        }

        #region public properties

        public ICommand UpdateAllChartPagePositionCommand { get; }
        public ICommand ToggleSetlistSongsMenuCommand { get; }
        public ICommand ViewSetlistSongCommand { get; }
        public ICommand ClosePopoversCommand { get; }
        public ICommand UnlockChartCommand { get; }
        public ICommand SyncToPlaybackCommand { get; }
        public ICommand OpenPlaybackSyncSettingsCommand { get; }
        public ICommand UpdateSetlistCommand { get; }
        public ICommand CancelSetlistUpdateCountdownCommand { get; }
        public ICommand HideGuideCueWarningCommand { get; }

        public ICommand SaveSetlistCommand
        {
            get => _saveSetlistCommand;
            set
            {
                if (object.Equals(_saveSetlistCommand, value))
                    return;
                _saveSetlistCommand = value;
                RaisePropertyChanged(nameof(SaveSetlistCommand));
            }
        }
        ICommand _saveSetlistCommand;

        public string UpdateSetlistMessageText
        {
            get => _updateSetlistMessageText;
            set
            {
                if (string.Equals(_updateSetlistMessageText, value, StringComparison.Ordinal))
                    return;
                _updateSetlistMessageText = value;
                RaisePropertyChanged(nameof(UpdateSetlistMessageText));
            }
        }
        string _updateSetlistMessageText;

        public bool ShowUpdateSetlistNotification
        {
            get => _showUpdateSetlistNotification;
            set
            {
                if (_showUpdateSetlistNotification == value)
                    return;
                _showUpdateSetlistNotification = value;
                RaisePropertyChanged(nameof(ShowUpdateSetlistNotification));
            }
        }
        bool _showUpdateSetlistNotification;

        public bool ShowAutoUpdateSetlistNotification
        {
            get => _showAutoUpdateSetlistNotification;
            set
            {
                if (_showAutoUpdateSetlistNotification == value)
                    return;
                _showAutoUpdateSetlistNotification = value;
                RaisePropertyChanged(nameof(ShowAutoUpdateSetlistNotification));
            }
        }
        bool _showAutoUpdateSetlistNotification;

        /// <summary>
        /// The sync and demo properties are derived from Setlist, so they are raised before Setlist
        /// itself. Assigning an equal instance raises nothing.
        /// </summary>
        public Setlist Setlist
        {
            get => _setlist;
            private set
            {
                if (object.Equals(_setlist, value))
                    return;
                _setlist = value;
                RaisePropertyChanged(nameof(SetlistMatchesConnectedDevice));
                RaisePropertyChanged(nameof(ShowSyncToPlayback));
                RaisePropertyChanged(nameof(IsDemoMode));
                RaisePropertyChanged(nameof(Setlist));
            }
        }
        Setlist _setlist;

        /// <summary>
        /// True when the connected device reports this setlist's ID and version, or when the
        /// setlist is a demo. For example, loaded setlist 12 at version 3 against a device on 12 at
        /// version 4 gives false; CheckIfActiveSetlistShouldAutoUpdate handles that case. With no
        /// setlist and no device, both comparisons become null == null and come out true.
        /// </summary>
        bool SetlistMatchesConnectedDevice => (Setlist?.ID == _syncService.ConnectedDevice?.SetlistID && _syncService.ConnectedDevice?.SetlistVersion == Setlist?.Version) || (Setlist?.IsDemoSetlist ?? false);
        /// <summary>
        /// A missing device counts as demo ID 0, so it reads as not a demo.
        /// </summary>
        bool ConnectedDeviceIsDemoSetlist => (_syncService.ConnectedDevice?.SetlistDemoID ?? 0) > 0;
        /// <summary>
        /// Offers the sync button only when a device is connected, is on this setlist version and
        /// sync has not started yet.
        /// </summary>
        public bool ShowSyncToPlayback => _syncService.IsConnected && SetlistMatchesConnectedDevice && !_syncService.IsActive;

        public bool ShowSyncLostConnection => _syncService.IsTryingToReconnect;

        /// <summary>
        /// Setting the list also raises CurrentMeasuredChart, because that property reads from this
        /// list at CurrentChartIndex.
        /// </summary>
        public List<SetlistMeasuredChart> MeasuredCharts
        {
            get => _measuredCharts;
            private set
            {
                if (object.Equals(_measuredCharts, value))
                    return;
                _measuredCharts = value;
                RaisePropertyChanged(nameof(CurrentMeasuredChart));
                RaisePropertyChanged(nameof(MeasuredCharts));
            }
        }
        private List<SetlistMeasuredChart> _measuredCharts;

        /// <summary>
        /// Every property derived from CurrentChart is raised here, because CurrentChart is looked
        /// up in this list.
        /// </summary>
        public List<SetlistChart> SetlistCharts
        {
            get => _setlistCharts;
            private set
            {
                if (object.Equals(_setlistCharts, value))
                    return;
                _setlistCharts = value;
                RaisePropertyChanged(nameof(CurrentChart));
                RaisePropertyChanged(nameof(ShowChartSettingsButton));
                RaisePropertyChanged(nameof(ShowRequestChart));
                RaisePropertyChanged(nameof(ShowSubscribe));
                RaisePropertyChanged(nameof(CurrentChartSongID));
                RaisePropertyChanged(nameof(SetlistCharts));
            }
        }
        private List<SetlistChart> _setlistCharts;
        public string SetlistSongBusyMessage
        {
            get => _setlistSongBusyMessage;
            set
            {
                if (string.Equals(_setlistSongBusyMessage, value, StringComparison.Ordinal))
                    return;
                _setlistSongBusyMessage = value;
                RaisePropertyChanged(nameof(SetlistSongBusyMessage));
            }
        }
        string _setlistSongBusyMessage;

        /// <summary>
        /// Index shared by Setlist.Songs, SetlistCharts and MeasuredCharts. The setter only raises
        /// notifications; SetCurrentChartIndexAsync also refreshes the chart info.
        /// </summary>
        public int CurrentChartIndex
        {
            get => _currentChartIndex;
            private set
            {
                if (_currentChartIndex == value)
                    return;
                _currentChartIndex = value;
                RaisePropertyChanged(nameof(CurrentChart));
                RaisePropertyChanged(nameof(ShowChartSettingsButton));
                RaisePropertyChanged(nameof(ShowRequestChart));
                RaisePropertyChanged(nameof(ShowSubscribe));
                RaisePropertyChanged(nameof(CurrentChartSongID));
                RaisePropertyChanged(nameof(CurrentMeasuredChart));
                RaisePropertyChanged(nameof(CurrentChartIndex));
            }
        }
        int _currentChartIndex;

        public override bool IsDemoMode => Setlist != null && Setlist.IsDemoSetlist;

        /// <summary>
        /// Does nothing when the index is unchanged. SelectCurrentChartAsync therefore refreshes
        /// the chart info itself when the requested song is already current.
        /// </summary>
        public async Task SetCurrentChartIndexAsync(int index)
        {
            if (CurrentChartIndex != index)
            {
                CurrentChartIndex = index;
                await UpdateCurrentChartInfoFromIndexAsync();

                PopulateDefaultArrangementSections(CurrentMeasuredChart);
            }
        }

        /// <summary>
        /// Negative values are dropped, so subtracting 1 at page 0 leaves the position where it is.
        /// A change updates the same-chart flags before listeners hear of it.
        /// </summary>
        public override int AllChartsPagePosition
        {
            get => _allChartsPagePosition;
            set
            {
                if (_allChartsPagePosition == value)
                    return;
                if (value < 0)
                    return;

                _allChartsPagePosition = value;
                OnAllChartsPagePositionChanged();
                RaisePropertyChanged(nameof(AllChartsPagePosition));
            }
        }

        /// <summary>
        /// Computed on every read, and null when SetlistCharts is null, empty, or shorter than
        /// CurrentChartIndex + 1.
        /// </summary>
        public SetlistChart CurrentChart => ResolveCurrentChartFromIndex();

        /// <summary>
        /// Needs at least CurrentChartIndex + 1 measured charts. With 3 charts, index 2 gives
        /// MeasuredCharts[2] and index 3 gives null.
        /// </summary>
        public override FormsMeasuredChart CurrentMeasuredChart => ((MeasuredCharts != null) && MeasuredCharts.Count >= CurrentChartIndex + 1) ? MeasuredCharts[CurrentChartIndex] : null;

        public bool IsNextPageSameChart
        {
            get => _isNextPageSameChart;
            set
            {
                if (_isNextPageSameChart == value)
                    return;
                _isNextPageSameChart = value;
                RaisePropertyChanged(nameof(IsNextPageSameChart));
            }
        }
        /// <summary>
        /// Starts as true so that navigation is not held back before any pages exist.
        /// </summary>
        bool _isNextPageSameChart = true;

        public bool IsPreviousPageSameChart
        {
            get => _isPreviousPageSameChart;
            set
            {
                if (_isPreviousPageSameChart == value)
                    return;
                _isPreviousPageSameChart = value;
                RaisePropertyChanged(nameof(IsPreviousPageSameChart));
            }
        }
        bool _isPreviousPageSameChart = true;

        /// <summary>
        /// A null chart gives null == SheetMusic, which is false, so the button shows whenever
        /// there is no current chart.
        /// </summary>
        public override bool ShowChartSettingsButton => !(CurrentChart?.SetlistSong?.ContentType == ChartContentType.SheetMusic);

        public override bool IsInSetlist => true;

        public bool ShowGuideCueWarning
        {
            get => _showGuideCueWarning;
            set
            {
                if (_showGuideCueWarning == value)
                    return;
                _showGuideCueWarning = value;
                RaisePropertyChanged(nameof(ShowGuideCueWarning));
            }
        }
        bool _showGuideCueWarning;
        #endregion


        #region public methods
        /// <summary>
        /// Runs once per instance unless args has "ForceInitialize" set to "true". Values are
        /// parsed with bool.Parse and int.Parse, so a malformed value throws. A "SetlistID" without
        /// "Version" or "AutoUpdate" throws KeyNotFoundException. Args hold either a demo request
        /// or a setlist ID, plus an optional "SetlistSongID" to open at and an optional
        /// "SyncWithPlayback".
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            bool forceInitialize = false;
            if (args != null && args.ContainsKey("ForceInitialize"))
            {
                forceInitialize = bool.Parse(args["ForceInitialize"]);
            }

            if (_initialized && !forceInitialize)
            {
                return;
            }
            // Set before any awaits, so a second call made while the first is still loading
            // returns at once.
            _initialized = true;

            await RunIsBusyTaskAsync(async () =>
            {
                await base.InitializeAsync(args);

                if (args != null)
                {
                    bool syncToPlayback = false;
                    if (args.ContainsKey("SyncWithPlayback"))
                    {
                        syncToPlayback = bool.Parse(args["SyncWithPlayback"]);
                    }
                    if (syncToPlayback)
                    {
                        // A paging layout is switched to scrolling before the setlist loads, and
                        // sync itself is only turned on further down, once the setlist exists.
                        ForceScrollingChartsForPlaybackSync();
                    }

                    bool showDemoSetlist = args.ContainsKey("ShowDemoSetlist") && bool.Parse(args["ShowDemoSetlist"]);
                    if (showDemoSetlist)
                    {
                        int? selectedSetlistSongID = null;
                        if (args.ContainsKey("SetlistSongID"))
                        {
                            selectedSetlistSongID = int.Parse(args["SetlistSongID"]);
                        }
                        await LoadDemoSetlistAsync(selectedSetlistSongID);
                    }
                    else if (args.ContainsKey("SetlistID"))
                    {
                        int setlistID = int.Parse(args["SetlistID"]);
                        int version = int.Parse(args["Version"]);
                        bool autoUpdate = bool.Parse(args["AutoUpdate"]);
                        int? selectedSetlistSongID = null;
                        if (args.ContainsKey("SetlistSongID"))
                        {
                            selectedSetlistSongID = int.Parse(args["SetlistSongID"]);
                        }
                        await LoadSetlistAsync(setlistID, version, selectedSetlistSongID, true, autoUpdate);
                    }

                    if (syncToPlayback)
                    {
                        // Sync starts after loading, so CheckIfActiveSetlistShouldAutoUpdate can
                        // compare the loaded Setlist version with the connected device's.
                        _syncService.TogglePlaybackSync(syncToPlayback);
                        CheckIfActiveSetlistShouldAutoUpdate();
                    }
                }

                RaisePropertyChanged(nameof(ShowRehearsalMixPlayer));
            }, AppResources.PreparingChartsText);

            // Cleared after the busy task, whether or not anything was loaded.
            FormsApp.ChartCustomizations.ApplyingChanges = false;
        }

        /// <summary>
        /// Stops playback sync and removes every subscription made in the constructor. It also
        /// disposes the countdown timer and each chart page.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _syncService.TogglePlaybackSync(false);
            _syncService.ConnectivityChanged -= SyncService_ConnectivityOrSetlistChanged;
            _syncService.SetlistChanged -= SyncService_ConnectivityOrSetlistChanged;
            _syncService.IsActiveChanged -= SyncService_IsActiveChanged;
            ChartSettingsViewModel.SelectedChartSelectionDeleted -= ChartSettingsViewModel_SelectedChartSelectionDeleted;

            App.Messenger.Unregister<SetlistPageMessage>(this, HandleSetlistPageMessage);
            App.Messenger.Unregister<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
            App.Messenger.Unregister<CheckForChartUpdatesMessage>(this, HandleCheckForChartUpdatesMessage);
            App.Messenger.Unregister<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);
            App.Messenger.Unregister<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
            App.Messenger.Unregister<PlaybackSyncSetlistSongSelectedMessage>(this, HandlePlaybackSyncSetlistSongSelectedMessage);
            App.Messenger.Unregister<ArrangementSectionsUpdatedMessage>(this, HandleArrangementSectionsUpdatedMessage);
            App.Messenger.Unregister<ArrangementUpdatedMessage>(this, HandleArrangementUpdatedMessage);

            DisposeSetlistCountdownTimer();
            
            if (ChartPages != null && ChartPages.Count > 0)
            {
                foreach (BaseChartPage page in ChartPages)
                {
                    page.Dispose();
                }
            }
        }

        /// <summary>
        /// While the annotations toolbar is open, the position cannot cross into another chart. For
        /// example, with 5 pages at position 4 the next index, 5, is not below 5, so nothing moves.
        /// </summary>
        public override void GoToNextPage()
        {
            if (AnnotationsViewModel.IsToolbarOpen && !IsNextPageSameChart) return;

            int index = AllChartsPagePosition + 1;
            if (index < ChartPages.Count)
                AllChartsPagePosition = index;
        }

        /// <summary>
        /// Same toolbar rule as GoToNextPage. Below index 0 nothing moves.
        /// </summary>
        public override void GoToPreviousPage()
        {
            if (AnnotationsViewModel.IsToolbarOpen && !IsPreviousPageSameChart) return;

            var index = AllChartsPagePosition - 1;
            if (index >= 0) AllChartsPagePosition = index;
        }

        /// <summary>
        /// Marks only the measured chart at CurrentChartIndex as active, and none at all while the
        /// page is inactive.
        /// </summary>
        public void UpdateActiveChart(bool pageIsActive)
        {
            _pageIsActive = pageIsActive;
            if (MeasuredCharts != null && MeasuredCharts.Count > 0)
            {
                for (var i = 0; i <= MeasuredCharts.Count - 1; i++)
                {
                    MeasuredCharts[i].IsActive = _pageIsActive ? i == CurrentChartIndex : false;
                }
            }
        }

        /// <summary>
        /// Swaps the current chart's measured chart and its pages inside ChartPages. It works on a
        /// copy and then hands the whole list to SetChartPages so the view sees a new list. The
        /// chart is stored at CurrentChartIndex, and its old pages are found by SetlistSongID;
        /// First throws when no page for that song exists.
        /// </summary>
        public async Task ReplaceSetlistChartAsync(SetlistMeasuredChart chart, bool resetPagePosition = false, IProgress<double> progress = null)
        {
            if (_currentChartContainerHeight > 0)
            {
                // A separate copy so the view's current list is not changed while pages are
                // removed and inserted.
                var chartPages = ChartPages.ToList();

                MeasuredCharts[CurrentChartIndex] = chart;
                var index = MeasuredCharts.IndexOf(chart);

                var currentPages = chartPages.Where(c => c.SetlistSongID == chart.SetlistSongID).ToList();

                var newChartPages = await GetPagesForChartAsync(chart, _currentChartContainerHeight, chart.SelectedKey, progress);
                newChartPages.ForEach(p => p.ChartIndex = index);

                // The new pages go where the first old page of that song stood.
                var startIndex = chartPages.IndexOf(currentPages.First());

                // Removes backwards so RemoveAt-style shifting never skips a page still to be
                // checked.
                for (var i = chartPages.Count - 1; i >= 0; i--)
                {
                    var page = chartPages[i];
                    if (page.ChartIndex == index)
                        chartPages.Remove(page);
                }

                // Inserting in reverse at one index keeps the new pages in order. With pages A0 A1
                // B0 B1 C0 and B getting three new pages: startIndex is 2, removal leaves A0 A1
                // C0, and the inserts give A0 A1 B0 B1 B2 C0.
                for (var i = newChartPages.Count - 1; i >= 0; i--)
                    chartPages.Insert(startIndex, newChartPages[i]);

                SetChartPages(chartPages);
                await UpdateChartSettingsPdfsAsync(chart);

                // Only callers asking for it jump to the replaced chart's first page. A key change
                // leaves the position alone.
                if (resetPagePosition)
                    UpdateChartPagePosition(startIndex, ChartPositionSetType.AllCharts);
                RaisePropertyChanged(nameof(CurrentMeasuredChart));
            }
        }

        /// <summary>
        /// Called by the view with the available height, after layout or after a reset.
        /// measureCharts only rebuilds the measured charts. Otherwise every page is rebuilt, each
        /// tagged with its chart's index in MeasuredCharts. Afterwards the carousel goes back to
        /// the song that was shown before.
        /// </summary>
        public async Task SetSetlistPagesAsync(double maxHeight, bool pagesHaveBeenReset, bool measureCharts = false)
        {
            _currentChartContainerHeight = maxHeight;

            if (MeasuredCharts == null)
            {
                return;
            }

            if (measureCharts)
            {
                InitializeMeasuredCharts();
                return;
            }

            // When a move is already pending, for example set by
            // HandleChartCustomizationsChangedMessage, the song recorded then is kept.
            if (ChartPages?.Count > 0 && !_moveToPageAfterLayout)
            {
                // Scrolling pages already built are kept unless the caller says they were reset.
                if (!pagesHaveBeenReset && FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Scrolling && ChartPages[0] is ScrolledChartPage)
                {
                    return;
                }

                BaseChartPage currentPage = ChartPages[AllChartsPagePosition];
                _moveToPageAfterLayout = true;
                _moveToSetlistSongID = currentPage.SetlistSongID;
            }

            var pages = new List<BaseChartPage>();

            var chartIndex = 0;
            foreach (var chart in MeasuredCharts)
            {
                var chartPages = await GetPagesForChartAsync(chart, maxHeight, chart.SelectedKey);
                chartPages.ForEach(p => p.ChartIndex = chartIndex);

                pages.AddRange(chartPages);
                chartIndex++;
            }

            // True only on the first build. UpdateCurrentChartInfoFromIndexAsync skips its work
            // while ChartPages is null, so the chart info must be filled in once pages first
            // exist.
            bool updateChartInfo = ChartPages == null;
            SetChartPages(pages);

            if (updateChartInfo)
            {
                // the first build of the pages is no swipe of the user's
                _syncIsUpdatingChart = true;
                await UpdateCurrentChartInfoFromIndexAsync();
                PopulateDefaultArrangementSections(CurrentMeasuredChart);
            }

            // Guards the PDF refresh against an index outside SetlistCharts.
            if (CurrentChartIndex >= 0 && CurrentChartIndex < SetlistCharts.Count)
            {
                var currentChart = SetlistCharts[CurrentChartIndex];
                await UpdateChartSettingsPdfsAsync(currentChart);
            }

            // Moving the carousel and setting the footer touch the view, so they run on the main
            // thread after the pages are set.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_moveToPageAfterLayout)
                {
                    // A missing page, for example when the song left the setlist, leaves the
                    // position unchanged, but the pending move is still cleared.
                    BaseChartPage page = ChartPages.FirstOrDefault(p => p.SetlistSongID == _moveToSetlistSongID);
                    if (page != null)
                    {
                        var pageIndex = ChartPages.IndexOf(page);
                        UpdateChartPagePosition(pageIndex, ChartPositionSetType.AllCharts);
                    }

                    _moveToPageAfterLayout = false;
                    _moveToSetlistSongID = 0;
                }

                SetChartFooter(CurrentChart);
                ResolveChartPageFromChartIndex();
            });
        }

        public override bool ShowRehearsalMixPlayer => base.ShowRehearsalMixPlayer && FormsApp.ChartCustomizations?.IsRehearsalMixPlayerEnabled == true;

        public bool ShowRequestChart => (CurrentChart?.IsPlaceholder == true && !CurrentChart.Unlockable && CurrentChart.ChartType == ChartContentType.DralalioChart);

        public bool ShowSubscribe => (CurrentChart?.IsPlaceholder == true && CurrentChart.Unlockable && CurrentChart.ChartType == ChartContentType.DralalioChart);

        public int CurrentChartSongID => CurrentChart?.SongID ?? 0;

        #endregion

        #region protected methods

        protected override bool IsChartPreview => false;

        /// <summary>
        /// Applies changes from the chart settings panel to the current chart while holding the
        /// semaphore. A chart selection change rebuilds the chart's pages, mapping progress 0 to 1
        /// onto BusyProgress 0 to 100. Otherwise a language change loads the other-language chart
        /// first, then a key or key ID change retransposes or relabels the chart and updates the
        /// rehearsal mix.
        /// </summary>
        protected override async void OnChartSettingsUpdated(ChartSettingsUpdatedEventArgs args)
        {
            SetlistSongBusyMessage = CurrentChart?.Title;

            await _chartSettingsUpdateMutex.WaitAsync();
            await RunIsBusyTaskAsync(async () =>
            {
                if (args.HasChartSelectionChange)
                {
                    await ProcessPdfChangeAsync(new System.Progress<double>(p => BusyProgress = (int)(100 * p)));
                }
                else
                {
                    BusyProgress = 100;

                    if (args.LanguageChange != null)
                    {

                        var chart = SetlistCharts[CurrentChartIndex];
                        if (chart?.ID != args.LanguageChange.ChartID)
                        {
                            // Fetched only to get the new language's title; the existing title is
                            // used when the fetch fails.
                            ChartResult chartResult = await ChartService.GetChartAsync(args.LanguageChange.ChartID, ChartContentType.DralalioChart, args.LanguageChange.Version, chart.SetlistSong.ContentID, chart.SetlistSong.ID, 0, false, false);

                            var chartTitle = chartResult.IsSuccess ? chartResult.Payload.Title : chart.Title;
                            // A demo setlist is changed only in memory and rebuilt at once. This
                            // return leaves the whole busy lambda, so a key change sent alongside
                            // it is not applied.
                            if (Setlist.IsDemoSetlist)
                            {
                                var setlistSong = Setlist.Songs[CurrentChartIndex];
                                setlistSong.ChartLanguageID = args.LanguageChange.ChartID;
                                await PopulateChartsFromSetlistAsync(setlistSong.ID);
                                return;
                            }
                            else
                            {
                                await _setlistService.ChangeSetlistSongLanguageAsync(Setlist.ID, chart.SetlistSong.ID, args.LanguageChange.ChartID, chartTitle, args.LanguageChange.Version, true);
                            }

                            // With -1 as the version, the same-setlist shortcut in
                            // LoadSetlistAsync only applies if the loaded Version is itself -1.
                            // Otherwise the setlist is fetched again, keeping the current pages
                            // and this song selected.
                            await LoadSetlistAsync(Setlist.ID, -1, chart.SetlistSong.ID, false);
                        }
                    }

                    if (args.KeyChange != null)
                    {
                        var currentChart = SetlistCharts[CurrentChartIndex];
                        var chartManifest = currentChart.OriginalChart;
                        var setlistSong = currentChart.SetlistSong;

                        // Key is the chart's display key; KeyID is the song's stored key. A change
                        // to either one counts.
                        bool keyChanged = currentChart.Key != args.KeyChange.SelectedKey;
                        bool keyIDChanged = setlistSong.KeyID != args.KeyChange.KeyID;
                        bool chartSettingsChanged = keyChanged || keyIDChanged;

                        if (chartSettingsChanged)
                        {
                            App.Logger(GetType().Name).Trace($"Key updated on Setlist Chart {args.KeyChange.SelectedKey} for chart[{currentChart?.ID}]{currentChart?.Title}");

                            if (args.LanguageChange != null)
                            {
                                ChartTitleKey = args.KeyChange.Key;
                                ChartTitleCapoFret = args.KeyChange.CapoFret;
                            }

                            var oldKeyID = setlistSong.KeyID;
                            currentChart.Key = args.KeyChange.SelectedKey;

                            // For students only the chart's display key changes, while the song's
                            // Key and KeyID stay as they were.
                            if (CurrentAccount.UserRole != UserRole.Student)
                            {
                                setlistSong.KeyID = args.KeyChange.KeyID;
                                setlistSong.Key = args.KeyChange.Key;
                            }

                            // A real chart whose display key changed is transposed from its
                            // original and rebuilt. A placeholder chart, or a change to the key ID
                            // only, just relabels the placeholder page when one is showing.
                            if (!currentChart.IsPlaceholder && keyChanged)
                            {
                                BusyProgress = 100;

                                //This ensures the chart is re-transposed to the new key
                                currentChart.Transpose(chartManifest, FormsApp.ChartCustomizations.ChordDisplay.Type, args.KeyChange.SelectedKey);

                                var measuredChart = ConvertToMeasuredChart(currentChart);

                                await ReplaceSetlistChartAsync(measuredChart);
                            }
                            else
                            {
                                if (ChartPages[AllChartsPagePosition] is PlaceholderChartPage page)
                                    page.ChartKey = args.KeyChange.Key;
                            }

                            //update if the Model Key is different, but not a demo, and the setlist can be updated.
                            if (oldKeyID != args.KeyChange.KeyID && !Setlist.IsDemoSetlist && CanUpdateSetlists)
                            {
                                await _setlistService.ChangeSetlistSongKeyAsync(Setlist.ID, setlistSong.ID, args.KeyChange.KeyID);
                            }

                            int setlistSongID = currentChart.SetlistSong?.ID ?? 0;
                            var setlistSongSections = CurrentChart.SetlistSong.Sections;
                            bool isDefaultArrangement = IsDefaultArrangement(chartManifest.DefaultArrangementSections, setlistSongSections);
                            // For a demo setlist the song ID is passed a second time in the demo
                            // position; otherwise 0 is passed there.
                            UpdateRehearsalMix(currentChart, currentChart.SetlistSong.Duration, args.KeyChange.KeyID, setlistSongID, Setlist.IsDemoSetlist ? setlistSongID : 0, isDefaultArrangement, setlistSongSections);
                        }
                    }
                }
            }, AppResources.PreparingChartsText);
            // Released only after the busy task has finished, so the next queued update sees this
            // one's pages.
            _chartSettingsUpdateMutex.Release();
        }

        /// <summary>
        /// The cast holds because InitializeMeasuredCharts and ConvertToMeasuredChart only ever
        /// build SetlistMeasuredChart objects.
        /// </summary>
        protected override Task InvalidateCurrentChartAsync() => ReplaceSetlistChartAsync((SetlistMeasuredChart)CurrentMeasuredChart);

        protected override IList<SetlistSongSection> GetSetlistSongSections() => CurrentChart.SetlistSong.Sections;

        /// <summary>
        /// Shows the title of the song being rearranged before the shared loading view appears.
        /// </summary>
        protected override void ShowArrangementLoading()
        {
            SetlistSongBusyMessage = Setlist.Songs[CurrentChartIndex].Title;
            base.ShowArrangementLoading();
        }

        /// <summary>
        /// Central place where the carousel position moves. It also keeps CurrentChartIndex on the
        /// chart of the page shown. For pages with ChartIndex 0 0 1 2 2, index 3 selects chart 2.
        /// An index outside ChartPages falls back to chart 0. CurrentChart positions are ignored
        /// because a setlist only tracks positions across all charts.
        /// </summary>
        protected override async void UpdateChartPagePosition(int allChartsPageIndex, ChartPositionSetType setType)
        {
            if (setType == ChartPositionSetType.CurrentChart)
                return;

            if (AllChartsPagePosition != allChartsPageIndex)
            {
                AllChartsPagePosition = allChartsPageIndex;
            }

            base.UpdateChartPagePosition(allChartsPageIndex, ChartPositionSetType.AllCharts);

            if (ChartPages == null || ChartPages.Count == 0)
                return;

            if (ChartPages.Count > 0 && allChartsPageIndex >= 0 && allChartsPageIndex < ChartPages.Count)
            {
                var currentPage = ChartPages[allChartsPageIndex];
                var chartIndex = currentPage.ChartIndex;

                //sync the chart index if necessary
                if (chartIndex.HasValue && chartIndex.Value != CurrentChartIndex)
                {
                    await SetCurrentChartIndexAsync(chartIndex.Value);
                }
            }
            else
            {
                await SetCurrentChartIndexAsync(0);
            }
        }

        /// <summary>
        /// Highlights apply only to the current measured chart and run on the main thread, because
        /// the section views redraw.
        /// </summary>
        protected override void OnSectionStateUpdated(int highlightSectionID, bool? isLooping)
        {
            base.OnSectionStateUpdated(highlightSectionID, isLooping);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CurrentMeasuredChart != null)
                {
                    foreach (FormsMeasuredSection section in CurrentMeasuredChart.MeasuredSections)
                    {
                        section.UpdateHighlightedSection(highlightSectionID, isLooping);
                    }
                }
            });
        }

        /// <summary>
        /// Outlines are refreshed on every chart, not only the current one, so charts swiped to
        /// later already match the theme.
        /// </summary>
        protected override void OnApplicationThemeChanged(ApplicationThemeChangedMessage message)
        {
            base.OnApplicationThemeChanged(message);

            if (MeasuredCharts != null && MeasuredCharts.Count > 0)
            {
                foreach (SetlistMeasuredChart chart in MeasuredCharts)
                {
                    foreach (FormsMeasuredSection section in chart.MeasuredSections)
                    {
                        section.UpdateOutlineForThemeChange();
                    }
                }
            }

            UpdatePdfTheme();
        }

        /// <summary>
        /// Once the connection is back, a setlist not yet fully offline is reloaded so placeholder
        /// or failed charts can download. A demo setlist reloads the demo; any other reload keeps
        /// the current song and uses version -1 to avoid the same-setlist shortcut.
        /// </summary>
        protected override async void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();

            //If we currently don't have internet and we just got it back
            //And there is an active current setlist and chart
            if (App.Connectivity.IsConnected && Setlist != null && CurrentChart?.SetlistSong != null)
            {
                if (!Setlist.IsSetlistOffline)
                {
                    var forceRenewSetlistID = -1;
                    await RunIsBusyTaskAsync(async () =>
                    {
                        if (Setlist.IsDemoSetlist)
                            await LoadDemoSetlistAsync();
                        else
                            await LoadSetlistAsync(Setlist.ID, forceRenewSetlistID, CurrentChart.SetlistSong.ID, false);
                    });
                }
            }
        }

        /// <summary>
        /// Remeasures without transposing, using the layout change path.
        /// </summary>
        protected override void RemeasureCharts(bool showLoadingView)
            => RemeasureCharts(false, showLoadingView);

        /// <summary>
        /// Copies the chosen arrangement's ID, version and title onto the current song before
        /// saving through the setlist service.
        /// </summary>
        protected override Task SaveArrangementToSetlistLocallyAsync()
        {
            CurrentChart.SetlistSong.ArrangementID = ArrangementsViewModel.SelectedArrangement.ID;
            CurrentChart.SetlistSong.ArrangementVersion = ArrangementsViewModel.SelectedArrangement.Version;
            CurrentChart.SetlistSong.Arrangement = ArrangementsViewModel.SelectedArrangement.Title;
            return _setlistService.ChangeSetlistSongArrangementAsync(Setlist.ID, CurrentChart.SetlistSong);
        }

        protected override async Task SaveArrangementAsNewAsync()
        {
            await base.SaveArrangementAsNewAsync();
            CurrentChart.SetlistSong.ArrangementID = ArrangementsViewModel.SelectedArrangement.ID;
        }

        #endregion

        #region private methods

        /// <summary>
        /// When a specific song is asked for and the same ID and version are loaded, only that song
        /// is selected. Otherwise the setlist is fetched and every chart rebuilt. Progress jumps to
        /// 50 here and PopulateChartsFromSetlistAsync fills 50 to 100. On failure sync is
        /// disconnected, the user is told, and the page navigates back.
        /// </summary>
        async Task LoadSetlistAsync(int setlistID, int version, int? selectedSetlistSongID = null, bool clearCurrentSetlist = true, bool autoUpdate = false)
        {
            // If we are loading a Setlist that is the same as the one we've previously loaded, we can skip back to the already prepared charts
            if (Setlist?.ID == setlistID && Setlist?.Version == version && selectedSetlistSongID != null)
            {
                await SelectCurrentChartAsync(selectedSetlistSongID);
                return;
            }

            // Clearing removes stale charts and pages. Passing false keeps the current pages on
            // screen until the rebuild replaces them.
            if (clearCurrentSetlist)
            {
                Setlist = null;
                MeasuredCharts = null;
                SetlistCharts = null;

                if (ChartPages != null && ChartPages.Count > 0)
                {
                    ChartPages = null;
                    EnableAnnotationMenu = false;
                    UpdateNextPreviousPageSameChart();
                }
                CurrentChartIndex = 0;
            }

            BusyProgress = 50;

            var setlistResult = await _setlistService.GetSetlistAsync(setlistID, false, autoUpdate);
            if (setlistResult.IsSuccess)
            {
                // Also published as App.CurrentSetlist. A ModifiedSetlist payload marks local
                // changes.
                App.CurrentSetlist = Setlist = setlistResult.Payload;
                HasLocalChanges = Setlist is ModifiedSetlist;
                await PopulateChartsFromSetlistAsync(selectedSetlistSongID);
            }
            else
            {
                if (_syncService.IsConnected)
                    _syncService.Disconnect();
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.SetlistNotAvailableNotAdminText, AppResources.SetlistNotFoundText, "OK");
                await NavigateBackAsync();
            }
        }

        /// <summary>
        /// Without an account the page just navigates back. With no song requested, the demo opens
        /// on its first song, and First throws if the demo has no songs. A failure other than
        /// not-found does nothing here.
        /// </summary>
        async Task LoadDemoSetlistAsync(int? selectedSetlistSongID = null)
        {
            if (CurrentAccount == null)
            {
                await NavigateBackAsync();
                return;
            }

            var demoSetlistResult = await _setlistService.GetDemoSetlistAsync(CurrentAccount.SiteID);
            if (demoSetlistResult.IsSuccess)
            {
                Setlist = demoSetlistResult.Payload;
                if (selectedSetlistSongID == null)
                {
                    selectedSetlistSongID = Setlist.Songs.First().ID;
                }
                await PopulateChartsFromSetlistAsync(selectedSetlistSongID, isDemoSetlist: true);
                // Records that the demo setlist has been shown.
                await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.DemoSetlist, true);
            }
            else if (demoSetlistResult.SetlistNotFound)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.SetlistNotFoundText, AppResources.SetlistNotFoundText, "OK");
                await NavigateBackAsync();
            }
        }

        /// <summary>
        /// Every page-list change goes through here, so the same-chart flags and the annotation
        /// menu follow the new pages.
        /// </summary>
        void SetChartPages(List<BaseChartPage> pages)
        {
            ChartPages = pages;
            UpdateNextPreviousPageSameChart();
            // The annotation menu follows the first page of the current chart, and is off when
            // there are no pages.
            EnableAnnotationMenu = ChartPages?.FirstOrDefault(p => p.ChartIndex == CurrentChartIndex)?.SupportsAnnotations ?? false;
        }

        /// <summary>
        /// Turns every setlist song into a SetlistChart, using a placeholder when no chart is
        /// available. It then builds measured charts, initializes annotations and arrangements, and
        /// selects the requested song. The setlist counts as offline only when every song produced
        /// a chart that did not fail to download, and the chart count matches SongCount.
        /// </summary>
        async Task PopulateChartsFromSetlistAsync(int? selectedSetlistSongID, bool isDemoSetlist = false, bool shouldForceUpdateLocal = false)
        {
            var setlistCharts = new List<SetlistChart>();
            BusyMessage = AppResources.BuildingSetlistText;

            var isSetlistOffline = true;
            var songCount = 0;
            var totalCount = Setlist.Songs.Count;
            foreach (var setlistSong in Setlist.Songs)
            {
                songCount++;
                double songPercent = songCount / (double)totalCount;
                // The loop fills the second half of the progress bar. With 4 songs, the first
                // gives 0.25 × 50 = 12.5, which rounds away from zero to 13, so progress is 63;
                // the fourth gives 100. An empty song list skips the loop, so no division by zero
                // happens.
                int songProgressPercent = (int)Math.Round(50 * songPercent, MidpointRounding.AwayFromZero);
                BusyProgress = 50 + songProgressPercent;
                SetlistSongBusyMessage = setlistSong.Title;

                Chart chart = await ChartService.GetChartFromSetlistSongAsync(setlistSong, Setlist.IsDemoSetlist, AccountProvider.IsSubscribed, shouldForceUpdateLocal);
                if (chart == null)
                {
                    isSetlistOffline = false;
                    // The placeholder carries the song's chart ID, type, version and image, so the
                    // placeholder page can still show the song.
                    chart = GetOfflinePlaceholderChart(setlistSong.ChartID, setlistSong.ContentType, setlistSong.Version, setlistSong.ImageUrlFull);
                }
                else if (chart.DownloadFailed)
                {
                    isSetlistOffline = false;
                }

                var setlistChart = await ConvertToSetlistChartAsync(chart, setlistSong);
                setlistCharts.Add(setlistChart);
            }

            if (Setlist.SongCount != setlistCharts.Count)
                isSetlistOffline = false;
            await UpdateSetlistOfflineStatus(Setlist, isSetlistOffline);

            SetlistCharts = setlistCharts;
            InitializeMeasuredCharts();

            // Annotations and arrangements are initialized only after SetlistCharts is set,
            // because SelectCurrentChartAsync then reads the new charts.
            await AnnotationsViewModel.InitializeAsync(true, setlistCharts.ToArray());
            await ArrangementsViewModel.InitializeAsync(isDemoSetlist, SetlistCharts.ToArray());
            await SelectCurrentChartAsync(selectedSetlistSongID);
        }

        /// <summary>
        /// Writes only when the flag actually changes, and never for a demo setlist.
        /// </summary>
        async Task UpdateSetlistOfflineStatus(Setlist setlist, bool isSetlistOffline)
        {
            if (setlist != null && isSetlistOffline != setlist.IsSetlistOffline && !setlist.IsDemoSetlist)
            {
                setlist.IsSetlistOffline = isSetlistOffline;
                await _setlistService.UpdateSetlistAsync(setlist, true, true);
            }
        }

        /// <summary>
        /// Rebuilds every measured chart from SetlistCharts with the current customizations. It
        /// copies each chart's original and default arrangement sections, then announces the new
        /// set through the messenger.
        /// </summary>
        void InitializeMeasuredCharts()
        {
            var measuredCharts = new List<SetlistMeasuredChart>();
            BusyMessage = AppResources.PreparingChartsText;

            int chartIndex = 0;
            foreach (var chart in SetlistCharts)
            {
                SetlistSongBusyMessage = chart.Title;

                var mChart = ConvertToMeasuredChart(chart);
                mChart.OriginalSections = chart.OriginalChart.OriginalSections;
                mChart.DefaultArrangementSections = chart.OriginalChart.DefaultArrangementSections;
                measuredCharts.Add(mChart);
                chartIndex++;
            }

            MeasuredCharts = measuredCharts;

            App.Messenger.Send(new MeasuredChartsUpdatedMessage(MeasuredChartUpdatedMessageSource.Setlist));
        }

        /// <summary>
        /// Position comes from the chart's index in SetlistCharts. With 3 charts, 0 is first, 2 is
        /// last and 1 is sandwiched; a single chart is first. A chart not yet stored in
        /// SetlistCharts has index -1, so it is sandwiched and inactive.
        /// </summary>
        SetlistMeasuredChart ConvertToMeasuredChart(SetlistChart setlistChart)
        {
            var chartIndex = SetlistCharts.IndexOf(setlistChart);

            var mChart = SetlistMeasuredChart.MeasureSetlistChart(setlistChart, FormsApp.ChartCustomizations, HighlightedSectionId, IsLooping);
            mChart.SelectedKey = setlistChart.Key;
            mChart.IsActive = CurrentChartIndex == chartIndex;
            mChart.Position = (chartIndex == 0) ? SetlistPosition.FirstChart : (chartIndex == SetlistCharts.Count - 1) ? SetlistPosition.LastChart : SetlistPosition.SandwichedChart;
            return mChart;
        }

        /// <summary>
        /// An unknown or null song ID selects chart 0. When the chart is already current,
        /// SetCurrentChartIndexAsync would return without refreshing, so the info is refreshed
        /// here. Finally the carousel moves to that chart's first page.
        /// </summary>
        async Task SelectCurrentChartAsync(int? selectedSetlistSongID, bool resetSectionSelection = true)
        {
            if (Setlist != null)
            {
                var chartIndexToSelect = 0;
                SetlistSong previousSong = Setlist?.Songs.FirstOrDefault(x => x.ID == selectedSetlistSongID);
                if (previousSong != null)
                {
                    chartIndexToSelect = Setlist.Songs.IndexOf(previousSong);
                }

                if (CurrentChartIndex == chartIndexToSelect)
                {
                    await UpdateCurrentChartInfoFromIndexAsync(resetSectionSelection);
                }

                await SetCurrentChartIndexAsync(chartIndexToSelect);
                ResolveChartPageFromChartIndex();
            }
        }

        /// <summary>
        /// Moves to the first page whose ChartIndex is the current chart. Does nothing when no such
        /// page exists.
        /// </summary>
        void ResolveChartPageFromChartIndex()
        {
            if (ChartPages?.Count > 0)
            {
                BaseChartPage page = ChartPages.FirstOrDefault(c => c.ChartIndex == CurrentChartIndex);
                if (page != null)
                {
                    var pageIndex = ChartPages.IndexOf(page);
                    UpdateChartPagePosition(pageIndex, ChartPositionSetType.AllCharts);
                }
            }
        }

        /// <summary>
        /// Fills the title, footer, settings panel, annotations, arrangements, rehearsal mix and
        /// annotation toolbar for the current chart. A chart change while sync is active, not
        /// flagged as sync-driven and not during a busy task, is treated as a user swipe and stops
        /// sync.
        /// </summary>
        async Task UpdateCurrentChartInfoFromIndexAsync(bool resetSectionSelection = true)
        {
            if (_syncService.IsActive && !_syncIsUpdatingChart && !IsBusy)
            {
                App.Logger(GetType().Name).Trace("Cancelled Playback Sync because user swiped to a different chart");
                _syncService.TogglePlaybackSync(false);
            }
            _syncIsUpdatingChart = false;

            UpdateActiveChart(_pageIsActive);
            RaisePropertyChanged(nameof(CurrentChart));

            // Captured once, because CurrentChart can move on during the awaits below.
            var chart = CurrentChart;
            if (chart?.SetlistSong != null && ChartPages != null)
            {
                ChartTitle = chart.Title;

                SetChartFooter(chart);

                HasSectionData = chart.Sections.Any();

                // Both the PDF list and the page list are needed before the settings panel can
                // start, so this waits while ChartPages exists.
                var pdfsResult = await ChartService.GetPdfListAsync(chart.LibraryID, chart.ChartType);
                var pdfs = pdfsResult.Payload.ToArray();
                // another chart was chosen meanwhile (the first build of the pages runs beside the song selection): its own update shows it,
                // whichever of the two updates' awaits finish first
                if (chart != CurrentChart)
                    return;

                //Get default Pdf Settings
                var firstPage = ChartPages.FirstOrDefault(p => p.ChartIndex == CurrentChartIndex);
                // Only a PDF page has a PDF ID; other pages leave it null, which marks the active
                // page as not a PDF.
                int? selectedPdfID = (firstPage as BasePdfPage)?.PdfID;

                // The settings, annotation and arrangement view models are updated on the main
                // thread. After each await the chart is compared with CurrentChart again, so an
                // update for a chart no longer shown stops instead of overwriting the newer one.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    _chartPreferencesViewModel.IsActivePagePdf = selectedPdfID.HasValue;
                    var arrangementsForChart = await GetArrangementsForChartAsync(chart, chart.SetlistSong.ArrangementID);
                    if (chart != CurrentChart)
                        return;
                    await ChartSettingsViewModel.InitializeAsync(chart, chart.SetlistSong, null, pdfs, arrangementsForChart, selectedPdfID, IsDemoMode, _updateAvailable, CanEditArrangement);
                    if (chart != CurrentChart)
                        return;

                    // The key and capo shown in the title come from the settings panel once it has
                    // resolved them for this chart.
                    CurrentKey = ChartSettingsViewModel.CurrentKey;
                    ChartTitleKey = ChartSettingsViewModel.CurrentKey;
                    ChartTitleCapoFret = ChartSettingsViewModel.CapoFret;

                    await AnnotationsViewModel.ChartSelected(chart);
                    if (chart != CurrentChart)
                        return;

                    await ArrangementsViewModel.ChartSelectedAsync(chart, chart.SetlistSong.ArrangementID, chart.SetlistSong.ArrangementVersion);

                    var annotations = await GetAnnotationsForChartAsync(chart);
                    if (chart != CurrentChart)
                        return;
                    ChartSettingsViewModel.SetAnnotations(annotations);

                    UpdateDoesChartExistInKey(chart, firstPage, pdfs, CurrentKey);

                    EnableAnnotationMenu = firstPage?.SupportsAnnotations ?? false;
                });
                // Checked again after the main-thread block, because its early returns only leave
                // the lambda.
                if (chart != CurrentChart)
                    return;

                FormsApp.SetCurrentChart(chart);

                // Skipped when leaving arrangement editing, so the highlighted or looping section
                // survives.
                if (resetSectionSelection)
                    ResetLoopSectionState();

                //Rehearsal Mix
                //Get the necessary Chart parameters from CurrentChart
                int setlistSongID = chart.SetlistSong.ID;
                var setlistSongSections = chart.SetlistSong.Sections;
                bool isDefaultArrangement = IsDefaultArrangement(chart.OriginalChart.DefaultArrangementSections, setlistSongSections);
                UpdateRehearsalMix(chart, chart.SetlistSong.Duration, chart.SetlistSong.KeyID, setlistSongID, Setlist.IsDemoSetlist ? setlistSongID : 0, isDefaultArrangement, setlistSongSections);

                // The warning applies only to a custom arrangement, meaning one that differs from
                // the chart's default sections.
                await ShowGuideCueWarningIfNeededAsync(!isDefaultArrangement);
                ShowRehearsalMixUnavailable = !chart.HasRehearsalMix;
                if (ShowRehearsalMixUnavailable)
                {
                    ShowRmixLoading = false;
                }
                //end Rehearsal Mix

                //hide the annotations if we are previewing a placeholder chart
                if (chart.IsPlaceholder && AnnotationsViewModel.IsToolbarOpen)
                {
                    AnnotationsViewModel.ToggleToolbar(true);
                    _hidingAnnotations = true;
                }
                else if (_hidingAnnotations && !chart.IsPlaceholder)
                {
                    AnnotationsViewModel.ToggleToolbar(false);
                    _hidingAnnotations = false;
                }
            }
        }

        /// <summary>
        /// Without sync the loop is cleared with section 0. With sync the playback's setlist song
        /// section is highlighted, or its song section when the former is 0.
        /// </summary>
        void ResetLoopSectionState()
        {
            int sectionID = 0;
            if (_syncService.IsActive)
            {
                //Highlight based on set list song section or song section
                sectionID = _syncService.PlaybackSetlistSongSectionID != 0 ? _syncService.PlaybackSetlistSongSectionID : _syncService.PlaybackSongSectionID;
            }
            MessengerInstance.Send(new LoopSectionMessage(sectionID, false));
        }

        /// <summary>
        /// Ignored while a popover is open. Song actions move one chart and clamp at the ends
        /// rather than wrapping. With 5 charts at index 4, next gives 5, which is clamped to 4, so
        /// nothing happens. Every other action is handed to the base page-change handler at the
        /// current page position.
        /// </summary>
        async void HandleNavigationDeviceChartActionRequestMessage(NavigationDeviceChartActionRequestMessage message)
        {
            if (IsPopoverMenuOpen)
                return;

            switch (message.Action)
            {
                case NavigationDeviceAction.SongNext:
                case NavigationDeviceAction.SongPrevious:
                    var endIndex = (MeasuredCharts.Count - 1);
                    var newChartIndex = message.Action == NavigationDeviceAction.SongNext ? CurrentChartIndex + 1 : CurrentChartIndex - 1;
                    newChartIndex = (newChartIndex < 0) ? 0 : newChartIndex;
                    newChartIndex = (newChartIndex > endIndex) ? endIndex : newChartIndex;
                    if (CurrentChartIndex != newChartIndex)
                    {
                        var selectedSetlistSongID = Setlist.Songs[newChartIndex].ID;
                        await SelectCurrentChartAsync(selectedSetlistSongID);
                    }
                    break;

                default:
                    HandleChartPageChangeRequest(message.Action, AllChartsPagePosition);
                    break;
            }
        }

        /// <summary>
        /// Applies only to the setlist already loaded. A newer version clears the local-changes
        /// flag, since the incoming one replaces it.
        /// </summary>
        async void HandleSetlistUpdatedMessage(SetlistUpdatedMessage message)
        {
            if (Setlist?.ID != message.Setlist.ID)
                return;

            if (Setlist.Version < message.Setlist.Version)
                HasLocalChanges = false;

            Setlist = message.Setlist;

            // Only rebuild if we are actually doing something besides
            // changing the sync status of the setlist
            // e.g. don't rebuild when the Playback sync is started
            // since this will also restart the song
            if (!message.IgnoreSetlistRebuild)
            {
                IsPopoverMenuOpen = false;
                // Runs before the rebuild, while SetlistCharts still describes the old songs.
                // Settings of songs with negative IDs can then move to their new IDs.
                await UpdateChartSettingsIDsAsync();
                await PopulateChartsFromSetlistAsync(CurrentChart?.SetlistSong.ID, false, message.ShouldForceUpdateLocal);
                // Runs after the rebuild so pages left with old song IDs are renamed to the new
                // ones.
                UpdateSetlistSongIDs();

                if (message.ShouldForceUpdateLocal)
                {
                    ArrangementsViewModel.OpenArrangementSelection();
                }
            }
        }

        /// <summary>
        /// Follows the song chosen on the synced device. The flag keeps the resulting chart change
        /// from being read as a swipe, which would stop sync. In scrolling layout it then scrolls
        /// to the playing section, found by setlist song section ID first and song section ID
        /// second.
        /// </summary>
        async void HandlePlaybackSyncSetlistSongSelectedMessage(PlaybackSyncSetlistSongSelectedMessage message)
        {
            if (Setlist?.ID == message.SetlistID && CurrentChart?.SetlistSong.ID != message.SetlistSongID)
            {
                _syncIsUpdatingChart = true;

                try
                {
                    App.Logger(GetType().Name).Trace($"Moving to new setlist chart from playback sync setlistSongID: {message.SetlistSongID}");
                    await SelectCurrentChartAsync(message.SetlistSongID);

                    if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Scrolling)
                    {
                        Section activateSection = null;
                        if (CurrentChart?.Sections != null)
                        {
                            //Prefer the set list song section, but fallback to the regular song section (for bootstrapping playback state)
                            if (message.SetlistSongSectionID > 0)
                                activateSection = CurrentChart.Sections.FirstOrDefault(s => s.SetlistSongSectionID == message.SetlistSongSectionID);

                            activateSection = activateSection ?? CurrentChart.Sections.FirstOrDefault(s => s.ID == message.SongSectionID);
                        }

                        if (activateSection != null)
                        {
                            var scrollMessage = new ScrollToSectionMessage(CurrentChart.ID, CurrentChart.SetlistSong.ID, activateSection.ID, activateSection.SetlistSongSectionID)
                            {
                                FromPlaybackSync = true
                            };

                            App.Messenger.Send(scrollMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.Logger(GetType().Name).Error(ex, "Handling Playback Sync setlist song selected message failed");
                    // Cleared on failure so the next user swipe still stops sync.
                    _syncIsUpdatingChart = false;
                }
            }
        }

        /// <summary>
        /// Wraps around, unlike the navigation device actions. With 3 songs at index 0, previous
        /// goes to chart 2; at index 2, next goes to chart 0. A setlist with one song or none is
        /// ignored.
        /// </summary>
        void HandleSetlistPageMessage(SetlistPageMessage message)
        {
            if (Setlist.Songs.Count <= 1)
                return;
            BaseChartPage chartPage = null;
            switch (message.SetlistPageAction)
            {
                //Swipe to the previous chart: wrap around to the end if at the beginning
                case SetListPageAction.PreviousChart:
                    if (CurrentChartIndex == 0)
                        chartPage = ChartPages.FirstOrDefault(x => x.ChartIndex == Setlist.Songs.Count - 1);
                    else
                        chartPage = ChartPages.FirstOrDefault(x => x.ChartIndex == CurrentChartIndex - 1);
                    break;

                //Swipe to the next chart: wrap around to the beginning if we've reached the end
                case SetListPageAction.NextChart:
                    if (CurrentChartIndex == Setlist.Songs.Count - 1)
                        chartPage = ChartPages.FirstOrDefault(x => x.ChartIndex == 0);
                    else
                        chartPage = ChartPages.FirstOrDefault(x => x.ChartIndex == CurrentChartIndex + 1);
                    break;
            }

            if (chartPage != null)
            {
                var pageIndex = ChartPages.IndexOf(chartPage);
                UpdateChartPagePosition(pageIndex, ChartPositionSetType.AllCharts);
            }
        }

        void OnCarouselItemAppeared(ItemAppearedEventArgs args)
        {
            UpdateChartPagePosition(args.Index, ChartPositionSetType.AllCharts);
        }

        /// <summary>
        /// Decides how much rebuilding a customization change needs. A change to layout or chart
        /// type records the current song, so the rebuilt pages return to it.
        /// </summary>
        void HandleChartCustomizationsChangedMessage(FormsChartCustomizationsChangedMessage message)
        {
            RaisePropertyChanged(nameof(ShowFooter));

            if (ChartPages == null || ChartPages.Count == 0)
                return;

            bool transposeChanged = message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartType));
            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartLayout)) ||  transposeChanged)
            {
                BaseChartPage page = ChartPages[AllChartsPagePosition];
                _moveToPageAfterLayout = true;
                _moveToSetlistSongID = page.SetlistSongID;
            }

            // Changes that alter chart content force a full remeasure with transposition. So does
            // turning MD notes on or off while sections are condensed.
            bool shouldForceChartRemeasure = false;
            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsMDNotesEnabled)) && message.Customizations.SongSectionType.Type == SongSectionType.Condensed)
            {
                shouldForceChartRemeasure = true;
            }

            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.SongSectionType)) || message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChordDisplay)) || message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartType)) || message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartFontSize)))
            {
                shouldForceChartRemeasure = true;
            }

            // Toggling the rehearsal mix player or the song map changes the space available in
            // paging layout, so only measuring is needed there.
            bool isScrolledRmixOrSongMapResizeChange = FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging && (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsRehearsalMixPlayerEnabled)) || message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsSongMapEnabled)));
            bool isLayoutChange = message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartLayout));
            // && binds tighter than ||, so a layout change always asks for measuring. The other
            // measure-only case applies only when no forced remeasure is due.
            bool shouldMeasureChartOnly = !shouldForceChartRemeasure && isScrolledRmixOrSongMapResizeChange || isLayoutChange;
            if (shouldMeasureChartOnly || shouldForceChartRemeasure)
            {
                RemeasureCharts(shouldForceChartRemeasure, message.ShowLoadingView, message.Customizations.ChordDisplay.Type);
                if (transposeChanged)
                    UpdateScrollSections();
            }
            else if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsPdfThemeMatchingEnabled)))
            {
                UpdatePdfTheme();
            }

            // Cleared on every path that gets here, but not on the early return when there are no
            // pages.
            FormsApp.ChartCustomizations.ApplyingChanges = false;
        }

        /// <summary>
        /// Rebuilds measured charts, optionally transposing first, behind a busy view when asked.
        /// With transposition requested but no chord display given, the local function does
        /// nothing.
        /// </summary>
        void RemeasureCharts(bool shouldTransposeCharts, bool showLoadingView, ChordDisplay? chordDisplay = null)
        {
            if (showLoadingView)
            {
                SetlistSongBusyMessage = CurrentChart?.Title;
                RunIsBusyAction(() =>
                {

                    BusyProgress = 100;
                    InitializeChartPages();
                }, AppResources.PreparingChartsText);
            }
            else
            {
                InitializeChartPages();
            }

            void InitializeChartPages()
            {
                if (shouldTransposeCharts)
                {
                    if (chordDisplay.HasValue)
                        TransposeAndMeasureCharts(chordDisplay.Value);
                }
                else
                {
                    InitializeMeasuredCharts();
                }
            }
        }

        /// <summary>
        /// Asks the server for the current chart and refreshes the chart selections. A newer chart
        /// version rebuilds all charts, staying on this song. The user is told there are no updates
        /// only when the version is not newer and the selections did not change. A failed fetch
        /// throws into the catch, which logs and shows an error dialog.
        /// </summary>
        async void HandleCheckForChartUpdatesMessage(CheckForChartUpdatesMessage message)
        {
            try
            {
                if (!App.Connectivity.IsConnected)
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineSupportMessageText, "OK");
                }
                else
                {
                    await RunIsBusyTaskAsync(async () =>
                    {
                        BusyMessage = AppResources.CheckingForChartUpdatesText;

                        var setlistChart = SetlistCharts[CurrentChartIndex];
                        ChartResult chartResult = await ChartService.GetChartFromApiAsync(setlistChart.OriginalChart.ChartType, setlistChart.OriginalChart.IsPlaceholder, setlistChart.OriginalChart.ID, setlistChart.OriginalChart.SongID);
                        // Values are captured before the refresh, so the comparison below can tell
                        // whether any selection changed.
                        List<int> originalChartSelections = ChartSettingsViewModel.ChartSelections.Select(x => x.Value).ToList();

                        await ChartSettingsViewModel.RefreshChartSelections(false);

                        var chartsUpdated = !originalChartSelections.SequenceEqual(ChartSettingsViewModel.ChartSelections.Select(x => x.Value).ToList());
                        if (!chartResult.IsSuccess || chartResult.Payload == null)
                            throw new Exception($"Error checking for chart updates, message={chartResult.Message}.");
                        else if ((setlistChart.OriginalChart.Version < chartResult.Payload.Version))
                        {
                            SetlistSong song = Setlist.Songs[CurrentChartIndex];
                            await PopulateChartsFromSetlistAsync(song.ID);
                        }
                        else if (!chartsUpdated)
                        {
                            await App.UserNotifier.ShowOptionsDialogAsync(AppResources.NoChartUpdatesAvailableText, AppResources.CheckForChartUpdatesText, AppResources.OKText);
                        }

                    }, null, true);
                }
            }
            catch (Exception e)
            {
                App.Logger(GetType().Name).Error(e, $"Error checking for chart updates.");
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ErrorCheckingForChartUpdatesText, AppResources.CheckForChartUpdatesText, AppResources.OKText);
            }
        }

        /// <summary>
        /// Retransposes every chart from its original into its own key, unless chart type is
        /// NameOnly. Progress counts charts: with 4 charts, the first gives 25 and the last 100. It
        /// then starts the settings panel for the current chart without awaiting it, and rebuilds
        /// the measured charts.
        /// </summary>
        void TransposeAndMeasureCharts(ChordDisplay chordDisplay)
        {
            if (FormsApp.ChartCustomizations.ChartType.Type != ChartType.NameOnly)
            {
                for (int chartIndex = 0; chartIndex < SetlistCharts.Count; chartIndex++)
                {
                    SetlistChart chart = SetlistCharts[chartIndex];
                    SetlistSongBusyMessage = chart.Title;

                    var chartPercent = (chartIndex + 1) / (double)SetlistCharts.Count * 100;
                    BusyProgress = (int)Math.Round(chartPercent, MidpointRounding.AwayFromZero);
                    chart.Transpose(chart.OriginalChart, chordDisplay, chart.Key);
                }
            }

            var chartInfo = SetlistCharts[CurrentChartIndex];
            ChartSettingsViewModel.InitializeAsync(chartInfo, chartInfo.SetlistSong, null, null, null, null, IsDemoMode, false, CanEditArrangement);

            InitializeMeasuredCharts();
        }

        /// <summary>
        /// Opening the songs menu closes the settings and customization panels, and the popover
        /// flag follows the menu.
        /// </summary>
        void ToggleSetlistSongsMenu()
        {
            IsSetlistSongsMenuOpen = !IsSetlistSongsMenuOpen;
            ShowChartSettings = false;
            ShowChartCustomizations = false;

            IsPopoverMenuOpen = IsSetlistSongsMenuOpen;
        }

        /// <summary>
        /// Only songs found in the loaded setlist are selected, but the popover closes either way.
        /// </summary>
        async Task ViewSetlistSongAsync(SetlistSong setlistSong)
        {
            IsPopoverMenuOpen = false;

            if (Setlist.Songs.Contains(setlistSong))
            {
                IsSetlistSongsMenuOpen = false;
                await SelectCurrentChartAsync(setlistSong.ID);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when there are no charts or the index is out of range.
        /// </summary>
        SetlistChart ResolveCurrentChartFromIndex()
        {
            SetlistChart chart = null;

            if (SetlistCharts != null && SetlistCharts.Count > 0 && CurrentChartIndex >= 0 && CurrentChartIndex < SetlistCharts.Count)
                chart = SetlistCharts[CurrentChartIndex];

            return chart;
        }

        void ClosePopovers()
        {
            IsPopoverMenuOpen = false;
        }

        void UnlockChart()
        {
            App.ShowInAppPurchase();
        }

        /// <summary>
        /// Uses the same condition as the button's visibility. After starting sync it checks
        /// whether the device's setlist version needs an update.
        /// </summary>
        void SyncToPlayback()
        {
            if (ShowSyncToPlayback)
            {
                _syncService.TogglePlaybackSync(true, true);
                CheckIfActiveSetlistShouldAutoUpdate();
            }
        }
        
        async Task OpenPlaybackSyncSettingsAsync()
        {
            await FormsApp.Navigation.NavigateToAsync("///accountSettings/playbackSync", null, false);
        }

        /// <summary>
        /// Pauses sync during the server update, then reloads the setlist on the song playing in
        /// sync. Version 0 means the same-setlist shortcut only applies if the loaded Version is 0.
        /// Afterwards sync resumes if it had been active, or if the user cancelled a countdown. On
        /// failure the manual tap-to-update notice is shown.
        /// </summary>
        async Task UpdateSetlistAsync()
        {
            if (Setlist != null)
            {
                await RunIsBusyTaskAsync(async () =>
                {
                    var syncIsActive = _syncService.IsActive;
                    if (syncIsActive)
                    {
                        _syncService.TogglePlaybackSync(false);
                    }

                    LogicResultBase updateResult = await _setlistService.UpdateSetlistFromApiAsync(Setlist.ID);
                    if (updateResult.IsSuccess)
                    {
                        await LoadSetlistAsync(Setlist.ID, 0, _syncService.PlaybackSetlistSongID, false);

                        ShowUpdateSetlistNotification = false;
                        ShowAutoUpdateSetlistNotification = false;

                        if (syncIsActive || _shouldUpdateAndSync)
                        {
                            _syncService.TogglePlaybackSync(true);
                            _shouldUpdateAndSync = false;
                        }

                        RaisePropertyChanged(nameof(ShowSyncToPlayback));
                    }
                    else
                    {
                        UpdateSetlistMessageText = AppResources.SetlistTapToUpdateAndSyncText;
                        ShowAutoUpdateSetlistNotification = false;
                        ShowUpdateSetlistNotification = true;
                        App.Logger(GetType().Name).Error("Unable to update Setlist from the api");
                    }
                }, null);
            }
        }

        /// <summary>
        /// Connection or device setlist changes affect the sync button, the lost-connection notice
        /// and whether an auto-update countdown should start.
        /// </summary>
        void SyncService_ConnectivityOrSetlistChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(ShowSyncToPlayback));
            RaisePropertyChanged(nameof(ShowSyncLostConnection));
            CheckIfActiveSetlistShouldAutoUpdate();
        }

        /// <summary>
        /// Starting sync turns the rehearsal mix player off and forces scrolling layout.
        /// </summary>
        void SyncService_IsActiveChanged(object sender, EventArgs e)
        {
            if (_syncService.IsActive)
            {
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = false;
                RaisePropertyChanged(nameof(ShowRehearsalMixPlayer));
                ForceScrollingChartsForPlaybackSync();
            }

            RaisePropertyChanged(nameof(ShowSyncToPlayback));
            RaisePropertyChanged(nameof(ShowSyncLostConnection));
            RaisePropertyChanged(nameof(ShowFooter));
        }

        /// <summary>
        /// Once the warning has been dismissed, the flag keeps it from being raised again. A
        /// default arrangement never raises it.
        /// </summary>
        async Task ShowGuideCueWarningIfNeededAsync(bool isCustomArrangement)
        {
            bool wasGuideCueWarningHidden = await _userNotificationFlagService.HasShownNotificationAsync(UserNotification.RMixGuideCuesWarning);
            if (!wasGuideCueWarningHidden)
                ShowGuideCueWarning = isCustomArrangement;
        }

        /// <summary>
        /// Rebuilds the current chart with the default selection and resets its page position. The
        /// notice dialog is shown at the same time.
        /// </summary>
        async void ChartSettingsViewModel_SelectedChartSelectionDeleted()
        {
            //when a selected chart selection is deleted, update the chart to the default (None)
            await Task.WhenAll(ProcessPdfChangeAsync(), App.UserNotifier.ShowOptionsDialogAsync(AppResources.CurrentPdfDeletedMessageText, null, "OK"));
        }

        Task ProcessPdfChangeAsync(IProgress<double> progress = null)
            => ReplaceSetlistChartAsync(MeasuredCharts[CurrentChartIndex], true, progress);

        /// <summary>
        /// Only a paging layout is changed; scrolling is left as it is.
        /// </summary>
        void ForceScrollingChartsForPlaybackSync()
        {
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
            {
                ChangeLayout(ChartLayout.Scrolling);
            }
        }

        /// <summary>
        /// Starts the countdown only when sync is active, the device is on this setlist with a
        /// different version and not a demo, and no countdown notice is already showing. That last
        /// check keeps a second timer from starting. For example, the device on setlist 12 version
        /// 4 with version 3 loaded shows 5, then ticks down to 0 and updates.
        /// </summary>
        void CheckIfActiveSetlistShouldAutoUpdate()
        {
            if (Setlist != null &&
                _syncService.IsActive &&
                !ConnectedDeviceIsDemoSetlist &&
                _syncService.ConnectedDevice?.SetlistID == Setlist.ID &&
                _syncService.ConnectedDevice?.SetlistVersion != Setlist.Version &&
                !ShowAutoUpdateSetlistNotification)
            {
                //auto update setlist if we are syncing and an update is available
                _setlistUpdateCountdown = 5;
                _setlistUpdateTimer = new System.Timers.Timer(1000);
                _setlistUpdateTimer.Elapsed += SetlistUpdateTimer_Elapsed;
                _setlistUpdateTimer.Start();

                UpdateSetlistMessageText = string.Format(AppResources.SetlistAutoUpdateText, _setlistUpdateCountdown);
                ShowUpdateSetlistNotification = false;
                ShowAutoUpdateSetlistNotification = true;
            }
        }

        /// <summary>
        /// Elapsed runs on a timer thread, so the work moves to the main thread. Ticks from a timer
        /// that has since been disposed or replaced are dropped by the sender check.
        /// </summary>
        void SetlistUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_setlistUpdateTimer == null || !ReferenceEquals(sender, _setlistUpdateTimer))
                    return;

                _setlistUpdateCountdown--;
                UpdateSetlistMessageText = string.Format(AppResources.SetlistAutoUpdateText, _setlistUpdateCountdown);

                if (_setlistUpdateCountdown == 0)
                {
                    DisposeSetlistCountdownTimer();
                    // Marks that an update arrived, for ChartSettingsViewModel on later
                    // selections, before the update runs.
                    _updateAvailable = true;
                    await UpdateSetlistAsync();
                }
            });
        }

        /// <summary>
        /// Stops the countdown and stops sync, then offers a manual update. _shouldUpdateAndSync
        /// makes that manual update turn sync back on.
        /// </summary>
        void CancelSetlistUpdateCountdown()
        {
            DisposeSetlistCountdownTimer();
            UpdateSetlistMessageText = AppResources.SetlistTapToUpdateAndSyncText;
            ShowAutoUpdateSetlistNotification = false;
            ShowUpdateSetlistNotification = true;
            _shouldUpdateAndSync = true;
            _syncService.TogglePlaybackSync(false);
        }

        /// <summary>
        /// Nulling the field is what makes late ticks already queued on the main thread return
        /// early.
        /// </summary>
        void DisposeSetlistCountdownTimer()
        {
            if (_setlistUpdateTimer != null)
            {
                _setlistUpdateTimer.Stop();
                _setlistUpdateTimer.Dispose();
                _setlistUpdateTimer = null;
            }
        }

        /// <summary>
        /// Builds a placeholder chart for a song with no chart available. It also hides the
        /// language selector.
        /// </summary>
        Chart GetOfflinePlaceholderChart(int chartID, ChartContentType contentType, int version, string imageUrl)
        {
            var placeholderChart = new Chart
            {
                IsPlaceholder = true,
                ChartLanguageID = chartID,
                ImageURLFull = imageUrl,
                PlaceholderAlbumUrl = imageUrl,
                ChartType = contentType,
                Version = version
            };

            ShowLanguageSelector = false;

            return placeholderChart;
        }

        /// <summary>
        /// Refreshes the settings panel's PDF list and the does-chart-exist-in-key state for the
        /// current chart's first page. It needs ChartPages to be set.
        /// </summary>
        async Task UpdateChartSettingsPdfsAsync(Chart chart)
        {
            var firstChartPage = ChartPages.FirstOrDefault(p => p.ChartIndex == CurrentChartIndex);

            var pdfsResult = await ChartService.GetPdfListAsync(chart.LibraryID, chart.ChartType);
            var pdfs = pdfsResult.Payload.ToArray();
            int? selectedPdfID = (firstChartPage as BasePdfPage)?.PdfID;
            
            _chartPreferencesViewModel.IsActivePagePdf = selectedPdfID.HasValue;
            ChartSettingsViewModel.SetPdfs(pdfs, selectedPdfID, chart.IsPlaceholder);
            UpdateDoesChartExistInKey(chart, firstChartPage, pdfs, CurrentKey);
        }

        void OnAllChartsPagePositionChanged()
        {
            UpdateNextPreviousPageSameChart();
        }

        /// <summary>
        /// When any page carries a song ID no longer in the setlist, every page is given the ID of
        /// the song now at its chart index, matched by ChartID and ChartIndex. For example, a page
        /// still holding -3 gets the ID of the song at its chart index once the saved setlist
        /// replaces the negative ID.
        /// </summary>
        void UpdateSetlistSongIDs()
        {
            //detect if previous ChartIndex contains a stale Setlist SetlistSongID
            //that doesn't exist in the new setlist
            if (ChartPages?.Select(c => c.SetlistSongID).Except(SetlistCharts.Select(sc => sc.SetlistSong.ID)).Any() == true)
            {
                for (int chartIndex = 0; chartIndex < SetlistCharts.Count; chartIndex++)
                {
                    var setlistChart = SetlistCharts[chartIndex];
                    var pages = ChartPages.Where(x => x.ChartID == setlistChart.ID && x.ChartIndex == chartIndex);
                    foreach (var page in pages)
                    {
                        page.SetlistSongID = setlistChart.SetlistSong.ID;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while the chart order matches the new setlist's songs one to one. For each
        /// song whose old ID is negative, its settings move to the song now at the same index.
        /// </summary>
        async Task UpdateChartSettingsIDsAsync()
        {
            if (!SetlistCharts.Select(sc => sc.ID).SequenceEqual(Setlist.Songs.Select(s => s.ChartID)))
                return;

            for (int chartIndex = 0; chartIndex < SetlistCharts.Count; chartIndex++)
            {
                SetlistSong updatedSetlistSong = Setlist.Songs[chartIndex];
                SetlistChart setlistChart = SetlistCharts[chartIndex];

                if (setlistChart.SetlistSong.ID < 0)
                {
                    await ChartSettingsViewModel.UpdateChartSettingsIDAsync(setlistChart.SetlistSong.ID, setlistChart, updatedSetlistSong);
                }
            }
        }

        /// <summary>
        /// Adds a section to the current song's arrangement. The new setlist song section ID is one
        /// below the lowest existing ID, and never above -1: IDs 5, -1, -2 give -3; IDs 5, 7 give
        /// -1; an empty list gives -1. The ID is also written onto sectionToAdd. With no previous
        /// section it goes to the front; otherwise it goes right after that section in both lists.
        /// </summary>
        protected override void AddSection(FormsMeasuredSection sectionToAdd)
        {
            base.AddSection(sectionToAdd);

            SetlistChart chart = CurrentChart;
            var sections = chart.SetlistSong.Sections.ToList();
            int lowestOrder = sections.Select(x => x.SetlistSongSectionID).DefaultIfEmpty().Min();
            int setlistSongSectionID = Math.Min(lowestOrder, 0) - 1;
            var add = new SetlistSongSection { SetlistSongID = chart.SetlistSong.ID, SetlistSongSectionID = (sectionToAdd.SetlistSongSectionID = setlistSongSectionID), SongSectionID = sectionToAdd.ID };

            if (EditArrangementPreviousSection == null)
            {
                // The setlist song list is shifted by ArrangementEditOffset, while the chart's own
                // section list takes the new section at position 0.
                sections.Insert(chart.ArrangementEditOffset, add); //Will insert adjusted for the statically appended Intro/Outro
                chart.Sections.Insert(0, sectionToAdd); // Inserts into Measured chart same as CurrentChart.OriginalChart, which is the inserted location.
            }
            else
            {
                for (int i = 0; i < chart.Sections.Count; i++)
                {
                    Section section = chart.Sections[i];
                    if (section.SetlistSongSectionID == EditArrangementPreviousSection.SetlistSongSectionID)
                    {
                        chart.Sections.Insert(i + 1, sectionToAdd);
                        break;
                    }
                }
            }

            // Renumbers Order 1 to n. When a previous section is set, it inserts the new section
            // after it and extends the bound, so the inserted section gets its number on the next
            // pass.
            int sectionCount = sections.Count;
            for (int i = 0; i < sectionCount; i++)
            {
                SetlistSongSection section = sections[i];
                section.Order = i + 1;
                if (section.SetlistSongSectionID == EditArrangementPreviousSection?.SetlistSongSectionID)
                {
                    sections.Insert(i + 1, add);
                    sectionCount++;
                }
            }

            chart.SetlistSong.Sections = sections;
        }

        /// <summary>
        /// Removes every setlist song section with the removed section's ID and renumbers the rest
        /// from 1. Stepping i back after RemoveAt makes the item that slid into place get checked
        /// next. Only the first matching chart section is removed.
        /// </summary>
        protected override void RemoveSection(FormsMeasuredSection sectionToRemove)
        {
            base.RemoveSection(sectionToRemove);

            SetlistChart chart = CurrentChart;
            int count = chart.SetlistSong.Sections.Count;
            for (int i = 0; i < count; i++)
            {
                SetlistSongSection section = chart.SetlistSong.Sections[i];
                if (section.SetlistSongSectionID == sectionToRemove.SetlistSongSectionID)
                {
                    count--;
                    chart.SetlistSong.Sections.RemoveAt(i);
                    i--;
                }
                else
                {
                    section.Order = i + 1;
                }
            }

            Section sectionToDelete = chart.Sections.FirstOrDefault(s => s.SetlistSongSectionID == sectionToRemove.SetlistSongSectionID);
            chart.Sections.Remove(sectionToDelete);

            if (sectionToRemove.IsHighlighted)
            {
                App.Messenger.Send(new RehearsalMixRestartMessage()); //Restart the song if removing the highlighted section to avoid a crash.
            }
        }

        /// <summary>
        /// In paging layout the current song is remembered so ExitArrangementEditModeAsync can
        /// return to it.
        /// </summary>
        protected override Task EnterArrangementEditModeAsync()
        {
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
                _previousSetlistSongID = CurrentChart.SetlistSong.ID;

            return base.EnterArrangementEditModeAsync();
        }

        /// <summary>
        /// Leaves edit mode behind a busy view and returns to the remembered song without resetting
        /// the loop. Paging layout is then remeasured. Local changes are saved to the setlist, sent
        /// to the rehearsal mix with the highlighted section and loop state, and, when online,
        /// offered for saving to the cloud.
        /// </summary>
        protected override async Task ExitArrangementEditModeAsync()
        {
            await RunIsBusyTaskAsync(async () =>
            {
                BusyProgress = 100;
                await base.ExitArrangementEditModeAsync();
                if (_previousSetlistSongID != 0)
                {
                    await SelectCurrentChartAsync(_previousSetlistSongID, resetSectionSelection: false);
                    _previousSetlistSongID = 0;
                }
            }, null);

            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
                RemeasureCharts(false);

            if (HasLocalChanges)
            {
                await SaveArrangementToSetlistLocallyAsync();
                SetlistChart chart = CurrentChart;
                var highlightedSection = CurrentMeasuredChart.MeasuredSections.FirstOrDefault(s => s.IsHighlighted);
                var isLooping = highlightedSection?.IsLooping ?? false;
                var highlightedSetlistSongSectionID = highlightedSection?.SetlistSongSectionID ?? 0;
                bool isDefaultArrangement = IsDefaultArrangement(chart.OriginalChart.DefaultArrangementSections, chart.SetlistSong.Sections);
                App.Messenger.Send(new RehearsalMixSectionsUpdateMessage(chart.SetlistSong.Sections, isDefaultArrangement, highlightedSetlistSongSectionID, isLooping));
                await ShowGuideCueWarningIfNeededAsync(!isDefaultArrangement);

                if (!App.Connectivity.IsConnected)
                    return;
                string option = await App.UserNotifier.ShowOptionsDialogAsync(AppResources.SaveSongMapChangesText, AppResources.SaveSetlistText, AppResources.SaveToCloudText, AppResources.NotNowText);
                if (option == AppResources.SaveToCloudText)
                {
                    await SaveSetlistToCloud();
                }
            }
        }
        #region Setlist

        /// <summary>
        /// Saves the arrangement on the current song locally before opening the cloud save page.
        /// </summary>
        async Task SaveSetlistAsync()
        {
            await SaveArrangementToSetlistLocallyAsync();
            await SaveSetlistToCloud();
        }

        /// <summary>
        /// Cloud saving needs a connection. It opens the setlist note page in save mode for this
        /// setlist, not invoked from a chart.
        /// </summary>
        async Task SaveSetlistToCloud()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            var invokedFromChart = false;
            var args = new SetlistNotePageNavigationArgs(SetlistNoteMode.Save, Setlist.ID, invokedFromChart).ToNavigationArgs();

            await FormsApp.Navigation.NavigateToAsync("setlistNote", args, true);
        }

        #endregion
        /// <summary>
        /// Tells whether the neighbouring pages belong to the current chart. Positions at either
        /// end count as the same chart. For pages with ChartIndex 0 0 1 at position 1, next is
        /// false and previous is true. No pages, or a position past the end, sets both to false.
        /// </summary>
        void UpdateNextPreviousPageSameChart()
        {
            if (ChartPages == null || !ChartPages.Any() || AllChartsPagePosition >= ChartPages.Count)
            {
                IsNextPageSameChart = false;
                IsPreviousPageSameChart = false;
            }
            else
            {
                var currentPage = ChartPages[AllChartsPagePosition];
                if (ChartPages.Count > AllChartsPagePosition + 1)
                {
                    var nextPage = ChartPages[AllChartsPagePosition + 1];
                    IsNextPageSameChart = nextPage.ChartIndex == currentPage.ChartIndex;
                }
                else
                {
                    IsNextPageSameChart = true;
                }

                if (AllChartsPagePosition > 0)
                {
                    var previousPage = ChartPages[AllChartsPagePosition - 1];
                    IsPreviousPageSameChart = previousPage.ChartIndex == currentPage.ChartIndex;
                }
                else
                {
                    IsPreviousPageSameChart = true;
                }
            }
        }

        /// <summary>
        /// Hides the warning and stores the flag, so ShowGuideCueWarningIfNeededAsync never raises
        /// it again.
        /// </summary>
        async Task HideGuideCueWarningAsync()
        {
            ShowGuideCueWarning = false;
            await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.RMixGuideCuesWarning, true);
        }

        /// <summary>
        /// Applies a chosen arrangement to the current song while holding the semaphore. It
        /// rebuilds the song's sections, reloads the chart for them, saves the song, and swaps in
        /// the new chart and pages at the first page. The rehearsal mix is told the new sections.
        /// Errors are logged and the semaphore is released in finally.
        /// </summary>
        async void HandleArrangementSectionsUpdatedMessage(ArrangementSectionsUpdatedMessage message)
        {
            await _chartSettingsUpdateMutex.WaitAsync();
            try
            {
                HasLocalChanges = true;
                SetlistSongBusyMessage = Setlist.Songs[CurrentChartIndex].Title;

                IEnumerable<ArrangementSection> arrangementSections = GetArrangementSectionsForUpdatedMessage(message);

                await RunIsBusyTaskAsync(async () =>
                {
                    BusyProgress = 100;

                    SetlistSong setlistSong = UpdateSetlistSong(arrangementSections, message.ArrangementID, message.ArrangementName, message.ArrangementVersion);

                    Chart chart = await ChartService.GetChartFromSetlistSongAsync(setlistSong, Setlist.IsDemoSetlist, AccountProvider.IsSubscribed, false);

                    await _setlistService.ChangeSetlistSongArrangementAsync(Setlist.ID, setlistSong);

                    SetlistChart setlistChart = await ConvertToSetlistChartAsync(chart, setlistSong);
                    var measuredChart = ConvertToMeasuredChart(setlistChart);
                    measuredChart.OriginalSections = setlistChart.OriginalChart.OriginalSections;
                    measuredChart.DefaultArrangementSections = setlistChart.OriginalChart.DefaultArrangementSections;
                    SetlistCharts[CurrentChartIndex] = setlistChart;

                    //We can just force a remeasure since transposing should not be affected.
                    await ReplaceSetlistChartAsync(measuredChart, true);

                    // Arrangement ID 0 stands for the chart's default arrangement here and in
                    // GetArrangementSectionsForUpdatedMessage.
                    bool isDefaultArrangement = message.ArrangementID == 0;
                    App.Messenger.Send(new RehearsalMixSectionsUpdateMessage(setlistSong.Sections, isDefaultArrangement));
                    await ShowGuideCueWarningIfNeededAsync(!isDefaultArrangement);
                });

                HideArrangementLoading();
                SetCanRemoveArrangementSection();
            }
            catch (Exception e)
            {
                App.Logger(GetType().Name).Error(e, "Failed to handle ArrangementSectionsUpdatedMessage");
            }
            finally
            {
                _chartSettingsUpdateMutex.Release();
            }
        }

        /// <summary>
        /// For ID 0 the list is rebuilt from the current measured chart's default sections, ordered
        /// from 1 with arrangement section ID 0. Any other arrangement's sections are sorted by
        /// Order.
        /// </summary>
        IEnumerable<ArrangementSection> GetArrangementSectionsForUpdatedMessage(ArrangementSectionsUpdatedMessage message)
        {
            List<ArrangementSection> arrangementSections = null;

            // If we are saving the preferred default arrangement then we want to wipe out
            // all sections on the setlistSong, which will cause us to use the chart default arrangement
            if (message.ArrangementID == 0)
            {
                arrangementSections = new List<ArrangementSection>();
                FormsMeasuredChart chart = CurrentMeasuredChart;
                for (int i = 0; i < chart.DefaultArrangementSections.Count; i++)
                {
                    Section section = chart.DefaultArrangementSections[i];
                    arrangementSections.Add(new ArrangementSection(arrangementSectionID: 0, sectionID: section.SectionID, songSectionID: section.ID, order: i + 1));
                }
            }
            else
            {
                arrangementSections = message.ArrangementSections.OrderBy(s => s.Order).ToList();
            }

            return arrangementSections;
        }

        /// <summary>
        /// Replaces the current song's sections with new ones numbered -1, -2, -3 in the given
        /// order. It sets the arrangement fields and stores the song back in Setlist.Songs at the
        /// current index.
        /// </summary>
        SetlistSong UpdateSetlistSong(IEnumerable<ArrangementSection> arrangementSections, int arrangementID, string arrangementName, int arrangementVersion)
        {
            SetlistSong setlistSong = CurrentChart.SetlistSong;
            int setlistSongSectionID = -1;
            var newSetlistSongSections = new List<SetlistSongSection>();

            foreach (ArrangementSection section in arrangementSections)
            {
                newSetlistSongSections.Add(new SetlistSongSection { SetlistSongID = setlistSong.ID, SetlistSongSectionID = setlistSongSectionID--, SongSectionID = section.SongSectionID, SectionID = section.SectionID, Order = section.Order });
            }

            setlistSong.Sections = newSetlistSongSections;
            setlistSong.ArrangementID = arrangementID;
            setlistSong.Arrangement = arrangementName;
            setlistSong.ArrangementVersion = arrangementVersion;
            Setlist.Songs[CurrentChartIndex] = setlistSong;
            return setlistSong;
        }

        /// <summary>
        /// Chooses the chart key from saved settings only when they were made for the song's
        /// current key, and prefers the capo key. For example, song key G with settings original G,
        /// current A and an empty capo key gives A. If the settings' original is F, G is used. Real
        /// charts are transposed when the key differs from the original or chord display is not
        /// plain chords.
        /// </summary>
        async Task<SetlistChart> ConvertToSetlistChartAsync(Chart chart, SetlistSong setlistSong)
        {
            var setlistChart = chart.CopyTo<SetlistChart>();
            var chartSettings = await ChartSettingsViewModel.GetSettingsAsync(setlistSong.ID);
            string chartKey;
            //This is a bit convoluted, but the SetlistSong.Key doesn't always stay updated when settings are changed, so we need to check the original key before retrieving the current key.
            if (chartSettings != null && chartSettings.OriginalKey == setlistSong.Key)
                chartKey = string.IsNullOrEmpty(chartSettings.CurrentCapoKey) ? chartSettings.CurrentKey : chartSettings.CurrentCapoKey;
            else
                chartKey = setlistSong.Key;

            setlistChart.Initialize(setlistSong, chart, chartKey);
            if (!chart.IsPlaceholder && (chart.OriginalKey != setlistChart.Key || FormsApp.ChartCustomizations.ChordDisplay.Type != ChordDisplay.Chords))
                setlistChart.Transpose(chart, FormsApp.ChartCustomizations.ChordDisplay.Type, setlistChart.Key);
            return setlistChart;
        }

        /// <summary>
        /// True when the song has no sections or the chart has no default. Otherwise the song's
        /// song section IDs, skipping 0, must match the default's IDs in order. For example, 4, 0,
        /// 7 against 4, 7 is true, and 7, 4 against 4, 7 is false.
        /// </summary>
        bool IsDefaultArrangement(IEnumerable<Section> defaultArrangementSections, IEnumerable<SetlistSongSection> setlistSongSections)
        {
            //No arrangement selected and arrangement null
            if ((setlistSongSections != null && !setlistSongSections.Any()) || defaultArrangementSections == null)
                return true;

            var palaceSongSectionIDs = setlistSongSections.Select(s => s.SongSectionID).Where(x => x != 0);
            var defaultSongSectionIDs = defaultArrangementSections.Select(s => s.ID);
            bool isDefaultArrangement = palaceSongSectionIDs.SequenceEqual(defaultSongSectionIDs);
            return isDefaultArrangement;
        }

        /// <summary>
        /// A rename changes the current song's arrangement title only when it uses that
        /// arrangement, and marks local changes.
        /// </summary>
        void HandleArrangementUpdatedMessage(ArrangementUpdatedMessage message)
        {
            if (message.Change == ArrangementUpdatedMessage.ChangeType.Renamed)
            {
                var setlistSong = CurrentChart.SetlistSong;
                if (setlistSong.ArrangementID == message.ID)
                {
                    HasLocalChanges = true;
                    setlistSong.Arrangement = message.Title;
                }
            }

        }
        #endregion private methods
    }
}
