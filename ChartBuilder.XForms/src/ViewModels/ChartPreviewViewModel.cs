/*
 * Drives a preview page for a single chart, outside any setlist. InitializeAsync reads the
 * navigation arguments and calls LoadChartAsync, which gets a chart in one of three ways: from the
 * chart service, from a song search for placeholder songs, or as an offline stub.
 * InitializeChartAsync keeps the fetched chart untouched in _originalChart, transposes a clone
 * into Chart, and measures that clone into MeasuredChart through
 * ApplyMeasuredChartFromChartProperty. SetChartPages can only paginate once MeasuredChart exists.
 * Messenger messages and chart-settings events (customizations, key, language, selection, theme,
 * connectivity, update checks) re-run parts of this chain. Handlers attached in RegisterEvents are
 * detached in UnregisterEvents.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.XForms.Extensions;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Acts as the preview variant of the chart base class: IsChartPreview is true, IsInSetlist is
    /// false and it has no setlist song sections.
    /// </summary>
    public class ChartPreviewViewModel : ChartViewModelBase, IChartPreviewViewModel
    {
        /// <summary>
        /// Used only in LoadChartAsync, to look up a placeholder song by its ID.
        /// </summary>
        private readonly IDralalioService _dralalioService;
        /// <summary>
        /// Told after pagination whether the first page is a PDF page.
        /// </summary>
        private readonly IChartPreferencesViewModel _chartPreferencesViewModel;

        /// <summary>
        /// The chart as fetched, before any transposition; every Transpose call starts from it, so
        /// successive key changes do not stack. It is null until the first load, which also stops
        /// HandleChartCustomizationsChangedMessage from doing anything.
        /// </summary>
        private Chart _originalChart;
        /// <summary>
        /// Filled from the navigation arguments and cleared on every fresh InitializeAsync, so
        /// values from an earlier navigation do not carry over.
        /// </summary>
        private string _placeholderAlbumUrl;
        private int? _placeholderSongID;
        /// <summary>
        /// Remembered so that a chart measured later can be given the same active state through
        /// UpdateActiveChart.
        /// </summary>
        private bool _pageIsActive;
        /// <summary>
        /// Comes from the navigation arguments; while true, CanAddToSetlist is false.
        /// </summary>
        private bool _isSongContentBlocked;

        public ChartPreviewViewModel(IDralalioService dralalioService,
                                     IChartService chartService,
                                     IChartPreferencesViewModel chartPreferencesViewModel) : base(chartService)
        {
            _dralalioService = dralalioService;
            _chartPreferencesViewModel = chartPreferencesViewModel;

            // Each async lambda becomes an async void action, so the command returns at the
            // handler's first await.
            AddToSetlistCommand = new RelayCommand(
                async () => await AddToSetlistAsync());

            CloseCommand = new RelayCommand(
                async () => await CloseAsync());
        }

        #region Properties

        private Chart _chart;
        public Chart Chart
        {
            get { return _chart; }
            // ShowRehearsalMixPlayer depends on Chart.ChartType, so it is raised together with
            // Chart.
            private set
            {
                if (Equals(_chart, value))
                    return;
                _chart = value;

                RaisePropertyChanged(nameof(ShowRehearsalMixPlayer));
                RaisePropertyChanged(nameof(Chart));
            }
        }

        private FormsMeasuredChart _measuredChart;
        public FormsMeasuredChart MeasuredChart
        {
            get { return _measuredChart; }
            // CurrentMeasuredChart and CanAddToSetlist are derived from this value, so both are
            // raised whenever it changes.
            private set
            {
                if (Equals(_measuredChart, value))
                    return;
                _measuredChart = value;

                RaisePropertyChanged(nameof(CurrentMeasuredChart));
                RaisePropertyChanged(nameof(CanAddToSetlist));
                RaisePropertyChanged(nameof(MeasuredChart));
            }
        }

        public override FormsMeasuredChart CurrentMeasuredChart => MeasuredChart;

        /// <summary>
        /// The preview shows one chart, so the all-charts position is the same as that chart's page
        /// position.
        /// </summary>
        public override int AllChartsPagePosition { get => CurrentChartPagePosition; set => CurrentChartPagePosition = value; }

        /// <summary>
        /// All three must hold: a chart has been measured, the user may update setlists, and the
        /// song content is not blocked.
        /// </summary>
        public bool CanAddToSetlist => MeasuredChart != null && CanUpdateSetlists && !_isSongContentBlocked;

        public ICommand AddToSetlistCommand { get; }
        public ICommand CloseCommand { get; }

        public override bool IsInSetlist => false;

        private bool _isInSetlistBuilder;
        public bool IsInSetlistBuilder
        {
            get { return _isInSetlistBuilder; }
            private set
            {
                if (_isInSetlistBuilder == value)
                    return;
                _isInSetlistBuilder = value;

                RaisePropertyChanged(nameof(IsInSetlistBuilder));
            }
        }

        private bool _isPlaceholder;
        public bool IsPlaceholder
        {
            get { return _isPlaceholder; }
            private set
            {
                if (_isPlaceholder == value)
                    return;

                _isPlaceholder = value;
                RaisePropertyChanged(nameof(IsPlaceholder));
            }
        }

        /// <summary>
        /// Read from App.CurrentSetlist on every access; HandleSetlistUpdatedMessage raises the
        /// change so bindings read it again.
        /// </summary>
        public Setlist Setlist => App.CurrentSetlist;

        #endregion Properties

        #region Methods - Interface

        /// <summary>
        /// Base events are registered first; the chart-selection deletion handler and the four
        /// message handlers are attached here and removed in UnregisterEvents.
        /// </summary>
        public override void RegisterEvents()
        {
            base.RegisterEvents();

            ChartSettingsViewModel.SelectedChartSelectionDeleted += ChartSettingsViewModel_SelectedChartSelectionDeleted;
            MessengerInstance.Register<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
            MessengerInstance.Register<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);
            MessengerInstance.Register<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
            MessengerInstance.Register<CheckForChartUpdatesMessage>(this, HandleCheckForChartUpdatesMessage);
        }

        /// <summary>
        /// Detaches the same handlers in the same order and only then lets the base class
        /// unregister, the mirror image of RegisterEvents.
        /// </summary>
        public override void UnregisterEvents()
        {
            ChartSettingsViewModel.SelectedChartSelectionDeleted -= ChartSettingsViewModel_SelectedChartSelectionDeleted;
            MessengerInstance.Unregister<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
            MessengerInstance.Unregister<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);
            MessengerInstance.Unregister<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
            MessengerInstance.Unregister<CheckForChartUpdatesMessage>(this, HandleCheckForChartUpdatesMessage);

            base.UnregisterEvents();
        }

        /// <summary>
        /// When ChartID is present, the keys Version, IsSetlistBuilder and ContentType must also be
        /// present and parseable, or the Parse calls or the indexer throw. A Version of 0 matches
        /// any loaded version: with chart 12 v3 loaded, ChartID=12 and Version=0 returns early,
        /// while Version=4 reloads.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            if (args != null && args.ContainsKey("ChartID"))
            {
                var chartID = int.Parse(args["ChartID"]);
                var version = int.Parse(args["Version"]);

                // Set before the early return, so reusing an already loaded chart still picks up
                // the setlist-builder flag of the new navigation.
                IsInSetlistBuilder = bool.Parse(args["IsSetlistBuilder"]);

                if (Chart?.ID == chartID && (Chart?.Version == version || version == 0))
                {
                    // Chart already loaded for this page, skip re-initializing
                    return;
                }

                await base.InitializeAsync(args);

                // Clearing both raises their change notifications, so the view drops the previous
                // chart and CanAddToSetlist turns false while loading.
                Chart = null;
                MeasuredChart = null;

                var contentType = (ChartContentType)Enum.Parse(typeof(ChartContentType), args["ContentType"]);

                // Optional arguments fall back to false or null on each call.
                IsPlaceholder = false;
                if (args.ContainsKey("IsPlaceholder"))
                {
                    IsPlaceholder = bool.Parse(args["IsPlaceholder"]);
                }

                _isSongContentBlocked = false;
                if (args.ContainsKey("IsSongContentBlocked"))
                {
                    _isSongContentBlocked = bool.Parse(args["IsSongContentBlocked"]);
                }

                _placeholderAlbumUrl = null;
                if (args.ContainsKey("PlaceholderAlbumUrl"))
                {
                    _placeholderAlbumUrl = args["PlaceholderAlbumUrl"];
                }

                _placeholderSongID = null;
                if (args.ContainsKey("PlaceholderSongID"))
                {
                    _placeholderSongID = int.Parse(args["PlaceholderSongID"]);
                }

                if (Chart == null ||
                    (Chart != null && Chart.ID != chartID) ||
                    (Chart != null && Chart.ID == chartID && Chart.Version != version))
                {
                    await LoadChartAsync(chartID, contentType, version);
                }
            }
        }

        /// <summary>
        /// Base disposal runs first, then each page of the current pagination is disposed; null
        /// entries are skipped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (ChartPages != null)
            {
                foreach (var c in ChartPages)
                {
                    c?.Dispose();
                }
            }
        }

        #endregion Methods - Interface

        #region Methods

        /// <summary>
        /// The flag is stored even when nothing is measured yet, so InitializeChartAsync can
        /// reapply it to the next MeasuredChart.
        /// </summary>
        public void UpdateActiveChart(bool pageIsActive)
        {
            _pageIsActive = pageIsActive;

            if (MeasuredChart != null)
            {
                MeasuredChart.IsActive = _pageIsActive;
            }
        }

        /// <summary>
        /// Does nothing until a chart has been measured. With measureChart it only re-measures;
        /// that step paginates on its own only for a placeholder with no pages. With showProgress,
        /// pagination runs as a busy task whose progress fraction is shown as a percentage.
        /// Otherwise it paginates directly. maxHeight is passed through to GetPagesForChartAsync.
        /// </summary>
        public async Task SetChartPages(double maxHeight, bool measureChart = false, bool showProgress = false)
        {
            if (MeasuredChart == null)
            {
                return;
            }

            if (measureChart)
            {
                await ApplyMeasuredChartFromChartProperty();
            }
            else if (showProgress)
            {
                // Progress<T> raises its callback on the context captured here; a reported 0.42
                // becomes BusyProgress 42.
                var progress = new Progress<double>(p => BusyProgress = (int)(100 * p));
                await RunIsBusyTaskAsync(async () => await LoadChartPagesAsync(progress), null);
            }
            else
            {
                await LoadChartPagesAsync();
            }

            // After building the pages, fetches the PDF list for the chart's library. It then
            // marks the first page's PDF, if any, as selected in the settings and preferences, and
            // enables annotations only when that page supports them.
            async Task LoadChartPagesAsync(IProgress<double> pageProgress = null)
            {
                ChartPages = await GetPagesForChartAsync(MeasuredChart, maxHeight, null, pageProgress);

                var pdfListResult = await ChartService.GetPdfListAsync(Chart.LibraryID, Chart.ChartType, false);
                var pdfs = pdfListResult.Payload.ToArray();

                var firstPage = ChartPages?.FirstOrDefault();
                // Null when there are no pages or the first page is not a PDF page, which sets
                // IsActivePagePdf to false.
                var selectedPdfID = (firstPage as BasePdfPage)?.PdfID;

                _chartPreferencesViewModel.IsActivePagePdf = selectedPdfID.HasValue;
                ChartSettingsViewModel.SetPdfs(pdfs, selectedPdfID, MeasuredChart.IsPlaceholder);

                UpdateDoesChartExistInKey(MeasuredChart, firstPage, pdfs, CurrentKey);

                EnableAnnotationMenu = firstPage?.SupportsAnnotations ?? false;
            }
        }

        #endregion Methods

        #region Overrides

        /// <summary>
        /// The player shows only when the base allows it, the user has enabled it in the
        /// customizations, and the chart is a DralalioChart; a missing customizations object or
        /// chart counts as false.
        /// </summary>
        public override bool ShowRehearsalMixPlayer => base.ShowRehearsalMixPlayer &&
                                                       (FormsApp.ChartCustomizations?.IsRehearsalMixPlayerEnabled ?? false) &&
                                                       Chart?.ChartType == ChartContentType.DralalioChart;

        protected override bool IsChartPreview => true;

        /// <summary>
        /// A selection change is handled on its own and returns early, so language and key changes
        /// in the same update are ignored. Otherwise a language change is applied first and then
        /// the key change. Because the method is async void, callers do not wait for either one.
        /// </summary>
        protected override async void OnChartSettingsUpdated(ChartSettingsUpdatedEventArgs args)
        {
            if (args.HasChartSelectionChange)
            {
                CurrentKey = ChartSettingsViewModel.CurrentKey;
                ChartTitleKey = ChartSettingsViewModel.FullKeySignature;
                ChartTitleCapoFret = ChartSettingsViewModel.CapoFret;

                // Apply the measured chart to reflect the new selection
                await ApplyMeasuredChartFromChartProperty(true);

                return;
            }

            // Reloads only when the language points to a different chart ID than the one shown.
            if (args.LanguageChange != null &&
                Chart?.ID != args.LanguageChange.ChartID)
            {
                // The key is kept only when no key change follows; if one does, the reload resets
                // to the original key and the block below then applies the selected key.
                var retainKey = args.KeyChange == null;

                await LoadChartAsync(args.LanguageChange.ChartID, ChartContentType.DralalioChart, args.LanguageChange.Version, retainKey);
            }

            if (args.KeyChange != null)
            {
                // Called without await; the language reload above has already been awaited, so the
                // key is applied to the newly loaded chart.
                RunIsBusyAction(async () =>
                {
                    CurrentKey = args.KeyChange.SelectedKey;
                    ChartTitleKey = ChartSettingsViewModel.FullKeySignature;
                    ChartTitleCapoFret = ChartSettingsViewModel.CapoFret;
                    BusyProgress = 100;

                    if (!Chart.IsPlaceholder)
                    {
                        // Transposes from _originalChart rather than from the current Chart, so
                        // moving from G to A to C does not build on earlier transpositions.
                        Chart.Transpose(_originalChart, FormsApp.ChartCustomizations.ChordDisplay.Type, args.KeyChange.SelectedKey);
                        await ApplyMeasuredChartFromChartProperty();
                    }
                    else
                    {
                        // A placeholder has no notes to transpose, so only the key shown on its
                        // page is updated.
                        var placeholderPage = ChartPages?.FirstOrDefault() as PlaceholderChartPage;
                        if (placeholderPage != null)
                        {
                            placeholderPage.ChartKey = args.KeyChange.Key;
                        }
                    }

                    // The rehearsal mix follows the newly selected key ID.
                    UpdateRehearsalMix(Chart,
                                       Chart.Duration,
                                       args.KeyChange.KeyID,
                                       0,
                                       0);
                }, AppResources.PreparingChartText);
            }
        }

        /// <summary>
        /// showLoadingView is not used; the chart is re-measured with RemeasureChart's defaults,
        /// which means no transposition.
        /// </summary>
        protected override void RemeasureCharts(bool showLoadingView)
        {
            RemeasureChart();
        }

        protected override async Task InvalidateCurrentChartAsync()
        {
            await ApplyMeasuredChartFromChartProperty();
        }

        /// <summary>
        /// The preview has no setlist sections, so an empty list is returned rather than null.
        /// </summary>
        protected override IList<SetlistSongSection> GetSetlistSongSections()
        {
            return new List<SetlistSongSection>();
        }

        /// <summary>
        /// Once the connection is back, a displayed placeholder is reloaded with the same ID, type
        /// and version in case the real chart can now be fetched.
        /// </summary>
        protected override async void OnConnectivityChanged()
        {
            if (App.Connectivity.IsConnected && Chart != null && Chart.IsPlaceholder)
            {
                await LoadChartAsync(Chart.ID, Chart.ChartType, Chart.Version);
            }
        }

        /// <summary>
        /// Pushes the highlighted section and loop state to every measured section so the outlines
        /// update without re-measuring.
        /// </summary>
        protected override void OnSectionStateUpdated(int highlightSectionID, bool? isLooping)
        {
            base.OnSectionStateUpdated(highlightSectionID, isLooping);

            if (MeasuredChart != null)
            {
                foreach (var measuredSection in MeasuredChart.MeasuredSections)
                {
                    measuredSection.UpdateHighlightedSection(highlightSectionID, isLooping);
                }
            }
        }

        /// <summary>
        /// Section outlines and PDF colours are refreshed for the new theme; the chart is not
        /// re-measured.
        /// </summary>
        protected override void OnApplicationThemeChanged(ApplicationThemeChangedMessage message)
        {
            base.OnApplicationThemeChanged(message);

            if (MeasuredChart != null)
            {
                foreach (var measuredSection in MeasuredChart.MeasuredSections)
                {
                    measuredSection.UpdateOutlineForThemeChange();
                }
            }

            UpdatePdfTheme();
        }

        #endregion Overrides

        #region Methods - Private

        /// <summary>
        /// Wrapped in a busy task. A placeholder DralalioChart with a known song ID is resolved
        /// through a song search. Every other case asks the chart service and, when the chart
        /// cannot be had offline or the device is offline, keeps the current chart or shows an
        /// offline stub. A failed search, a search with no song, or any other service failure loads
        /// nothing and leaves Chart as it was.
        /// </summary>
        private async Task LoadChartAsync(int chartID, ChartContentType contentType, int version, bool retainCurrentKey = false)
        {
            await RunIsBusyTaskAsync(async () =>
            {
                // Set on every load; only the offline stub turns it off again.
                ShowLanguageSelector = true;

                // This fake progress is just for the perceived page load speed
                BusyProgress = 100;
                await Task.Delay(300);

                if (IsPlaceholder && contentType == ChartContentType.DralalioChart && _placeholderSongID != null)
                {
                    // Song stubs don't exist in the db, query the song via search to get the song detail and try loading chart
                    App.Logger().Trace($"Loading placeholder chart from songID {_placeholderSongID}");

                    // Asks for the song by ID and uses the first result.
                    var specificSongSearch = $"song:{_placeholderSongID.Value}";
                    var songSearchResult = await _dralalioService.GetSongsAsync(specificSongSearch, 1, SearchOrder.Alphabetical, false);
                    if (songSearchResult.IsSuccess)
                    {
                        var song = songSearchResult.Payload.FirstOrDefault();
                        if (song != null)
                        {
                            var chartResult = await ChartService.GetSongSectionsAsync(song.ID, contentType, version);
                            if (chartResult.IsSuccess)
                            {
                                // The fetched sections are marked as a placeholder and filled in
                                // with the song's image, artist, time signature, duration and
                                // status.
                                chartResult.Payload.PlaceholderAlbumUrl = ((Subcategory)song).ImageUrlFull;
                                chartResult.Payload.PlaceholderArtist = song.ArtistName;
                                chartResult.Payload.PlaceholderTimeSignature = song.TimeSignature;
                                // The requested chart ID is stored as the chart's language ID.
                                chartResult.Payload.ChartLanguageID = chartID;
                                chartResult.Payload.TimeSignature = song.TimeSignature;
                                chartResult.Payload.Artist = song.ArtistName;
                                chartResult.Payload.IsPlaceholder = true;
                                // Content counts as blocked for any song status other than
                                // Released; whether it can be unlocked follows HasChartAvailable.
                                chartResult.Payload.ContentBlocked = song.Status != SongStatus.Released;
                                chartResult.Payload.Unlockable = song.HasChartAvailable;
                                chartResult.Payload.Duration = song.Duration;
                                await InitializeChartAsync(chartResult.Payload, retainCurrentKey);
                            }
                            else
                            {
                                // No chart found for song, use placeholder
                                var defaultLanguageID = song.Languages.DefaultSongLanguage().ID;
                                // Built entirely from song metadata, using the song's default
                                // language and original key, because no chart sections were
                                // returned.
                                var placeholderChart = Chart.StubPlaceholderChart(chartID,
                                                                                  version,
                                                                                  ((Subcategory)song).Name,
                                                                                  song.HasChartAvailable,
                                                                                  song.Status != SongStatus.Released,
                                                                                  song.OriginalKeyID,
                                                                                  song.OriginalKey,
                                                                                  defaultLanguageID,
                                                                                  song.ArtistName,
                                                                                  ((Subcategory)song).ImageUrlFull,
                                                                                  ((Subcategory)song).ImageUrlThumb,
                                                                                  song.Bpm,
                                                                                  song.TimeID,
                                                                                  song.TimeSignature,
                                                                                  _placeholderSongID.Value,
                                                                                  false,
                                                                                  contentType);

                                // Note: The song may no longer have an active chart available, but this will be reflected whenever the user does attempt to request a chart
                                placeholderChart.Unlockable = song.HasChartAvailable;
                                placeholderChart.ContentBlocked = song.Status != SongStatus.Released;

                                await InitializeChartAsync(placeholderChart, retainCurrentKey);
                            }
                        }
                    }
                }
                else
                {
                    var chartResult = await ChartService.GetChartAsync(chartID, contentType, version, 0, 0, 0);
                    if (chartResult.IsSuccess)
                    {
                        // Show hi-res placeholder image for sheet music placeholders
                        if (chartResult.Payload.IsPlaceholder && contentType == ChartContentType.DralalioChart)
                        {
                            // Uses the album image passed in the navigation arguments.
                            chartResult.Payload.PlaceholderAlbumUrl = _placeholderAlbumUrl;
                        }

                        await InitializeChartAsync(chartResult.Payload, retainCurrentKey);
                    }
                    else if (chartResult.NotFoundOffline || !App.Connectivity.IsConnected)
                    {
                        // A chart is already on screen, so the user is told about being offline
                        // and the settings are refreshed for the existing chart instead of
                        // replacing it.
                        if (Chart != null)
                        {
                            await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineChartMessageText,
                                                                          AppResources.OfflineChartBuilderMessageText,
                                                                          "OK");

                            var annotations = await GetAnnotationsForChartAsync(Chart);

                            var pdfListResult = await ChartService.GetPdfListAsync(Chart.LibraryID, Chart.ChartType, false);
                            var pdfs = pdfListResult.Payload.ToArray();

                            var firstPage = ChartPages?.FirstOrDefault();
                            var selectedPdfID = (firstPage as BasePdfPage)?.PdfID;

                            await ChartSettingsViewModel.InitializeAsync(Chart, annotations: annotations, pdfs: pdfs, selectedPdfID: selectedPdfID);
                        }
                        else
                        {
                            // Nothing to show yet, so a bare stub is displayed instead.
                            await ShowOfflinePlaceholderChartAsync(chartID, contentType, version);
                        }
                    }
                }
            }, AppResources.PreparingChartText);
        }

        /// <summary>
        /// Show stub placeholder chart for offline display
        /// </summary>
        private async Task ShowOfflinePlaceholderChartAsync(int chartID, ChartContentType contentType, int version)
        {
            // Cleared first; InitializeChartAsync then sets it to the stub built below.
            _originalChart = null;

            // The stub carries only the ID (as ChartLanguageID), version, type and album image
            // from the navigation arguments.
            Chart = new Chart
            {
                IsPlaceholder = true,
                ChartLanguageID = chartID,
                ImageURLFull = _placeholderAlbumUrl,
                PlaceholderAlbumUrl = _placeholderAlbumUrl,
                ChartType = contentType,
                Version = version
            };

            // A stub has no languages to choose from.
            ShowLanguageSelector = false;

            await InitializeChartAsync(Chart);
        }

        /// <summary>
        /// Order matters. The original is stored and a clone transposed, then Chart is assigned and
        /// measured. Everything after that reads the measured chart or its pages: title, footer,
        /// active state, app-wide current chart, rehearsal mix, annotations, PDFs, settings, key
        /// existence, section map and default arrangement.
        /// </summary>
        private async Task InitializeChartAsync(Chart chart, bool retainCurrentKey = false)
        {
            _originalChart = chart;

            // Transpositions work on the clone, so _originalChart stays as the fixed source for
            // later key changes.
            var transposeChart = _originalChart.Clone();

            // Unless the caller keeps the current key, the title key and current key reset to the
            // chart's original key and the capo is cleared.
            if (!retainCurrentKey)
            {
                ChartTitleKey = transposeChart.OriginalKey;
                ChartTitleCapoFret = null;
                CurrentKey = transposeChart.OriginalKey;
            }

            // Only non-plain chord displays are transposed here; with plain Chords the clone is
            // used as fetched.
            if (FormsApp.ChartCustomizations.ChordDisplay.Type != ChordDisplay.Chords)
            {
                transposeChart.Transpose(_originalChart, FormsApp.ChartCustomizations.ChordDisplay.Type, CurrentKey);
            }

            Chart = transposeChart;
            await ApplyMeasuredChartFromChartProperty();
            ChartTitle = Chart.Title;
            SetChartFooter(Chart);

            UpdateActiveChart(_pageIsActive);

            // Sync the current chart with the app for the preferences
            FormsApp.SetCurrentChart(Chart);

            // Checked on the chart passed in, not on the transposed clone.
            ShowRehearsalMixUnavailable = !chart.HasRehearsalMix;
            UpdateRehearsalMix(Chart,
                               Chart.Duration,
                               Chart.OriginalKeyID,
                               0,
                               0);

            // Song Annotations are not initialized on opening, so initialize the view model here
            await AnnotationsViewModel.InitializeAsync(false, new[] { chart });

            // Pull annotations here since may not be enabled on Chart Preferences
            var annotations = await GetAnnotationsForChartAsync(chart);

            var pdfListResult = await ChartService.GetPdfListAsync(chart.LibraryID, chart.ChartType, false);
            var pdfs = pdfListResult.Payload.ToArray();

            // ApplyMeasuredChartFromChartProperty paginates only a placeholder with no pages, so
            // these may be pages from an earlier pagination.
            var firstPage = ChartPages?.FirstOrDefault();
            var selectedPdfID = (firstPage as BasePdfPage)?.PdfID;

            // The settings get the transposed clone, while the annotation and key-existence checks
            // use the chart as passed in.
            await ChartSettingsViewModel.InitializeAsync(transposeChart, annotations: annotations, pdfs: pdfs, selectedPdfID: selectedPdfID);

            UpdateDoesChartExistInKey(chart, firstPage, pdfs, CurrentKey);

            EnableAnnotationMenu = firstPage?.SupportsAnnotations ?? false;

            // Update measured chart original section map for setlist jumps
            MeasuredChart.OriginalSections = chart.OriginalSections;

            // Set the default arrangement
            PopulateDefaultArrangementSections(MeasuredChart);
        }

        /// <summary>
        /// Maps the changed property names onto two flags: transpose, and re-measure. Font size
        /// alone, or horizontal rehearsal-mix or song-map toggles, only transpose. Switching to a
        /// Vocals chart type transposes without re-measuring; other chart types, layouts, section
        /// types and chord displays do both. PDF theme matching is handled only when nothing else
        /// changed.
        /// </summary>
        private void HandleChartCustomizationsChangedMessage(FormsChartCustomizationsChangedMessage message)
        {
            // No chart has been loaded, so there is nothing to update.
            if (_originalChart == null)
                return;

            // Footer visibility may depend on any customization, so it is raised on every message.
            RaisePropertyChanged(nameof(ShowFooter));

            var shouldTransposeChart = false;
            var shouldApplyMeasuredChart = false;

            // SongSectionType affects the measured chart for MD Notes
            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsMDNotesEnabled)) &&
                message.Customizations.SongSectionType.Type == SongSectionType.Condensed)
            {
                shouldApplyMeasuredChart = true;
                shouldTransposeChart = true;
            }

            // SongSectionType and ChordDisplay affect the transposed chart for MD Notes
            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.SongSectionType)) ||
                message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChordDisplay)))
            {
                shouldApplyMeasuredChart = true;
                shouldTransposeChart = true;
            }

            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartType)) ||
                message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartLayout)))
            {
                // Reads the chart type from the app-wide customizations, not from the message.
                if (FormsApp.ChartCustomizations.ChartType.Type != ChartType.Vocals)
                {
                    shouldApplyMeasuredChart = true;
                }

                shouldTransposeChart = true;
            }

            if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.ChartFontSize)))
            {
                shouldTransposeChart = true;
            }

            // Rehearsal mix and song map indicators change for Horizontal layouts
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Horizontal &&
                (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsRehearsalMixPlayerEnabled)) ||
                message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsSongMapEnabled))))
            {
                shouldTransposeChart = true;
            }

            // The chord display comes from the message, so transposition uses the newly chosen
            // display.
            if (shouldTransposeChart || shouldApplyMeasuredChart)
                RemeasureChart(shouldApplyMeasuredChart, shouldTransposeChart, message.Customizations.ChordDisplay.Type);
            else if (message.CustomizationPropertyNames.Contains(nameof(ChartCustomizations.IsPdfThemeMatchingEnabled)))
                UpdatePdfTheme();

            // Cleared on every path past the early return, after RemeasureChart has been started.
            FormsApp.ChartCustomizations.ApplyingChanges = false;
        }

        /// <summary>
        /// Defaults re-measure without transposing. Transposition happens only when a chord display
        /// is given, and always starts from _originalChart with CurrentKey.
        /// </summary>
        private void RemeasureChart(bool shouldApplyMeasuredChart = true, bool shouldTransposeChart = false, ChordDisplay? chordDisplay = null)
        {
            RunIsBusyAction(async () =>
            {
                BusyProgress = 100;

                if (shouldTransposeChart && chordDisplay.HasValue)
                    Chart.Transpose(_originalChart, (ChordDisplay)chordDisplay, CurrentKey);

                // The footer is reset after re-measuring, because it is derived from the chart.
                if (shouldApplyMeasuredChart)
                {
                    await ApplyMeasuredChartFromChartProperty();
                    SetChartFooter(Chart);
                }
            }, AppResources.PreparingChartText);
        }

        /// <summary>
        /// Page turns from an external navigation device are handled relative to the current page.
        /// </summary>
        private void HandleNavigationDeviceChartActionRequestMessage(NavigationDeviceChartActionRequestMessage message)
        {
            HandleChartPageChangeRequest(message.Action, CurrentChartPagePosition);
        }

        private void HandleSetlistUpdatedMessage(SetlistUpdatedMessage message)
        {
            RaisePropertyChanged(nameof(Setlist));
        }

        /// <summary>
        /// Measures Chart with the current customizations, highlight and loop state. It then tells
        /// listeners, tagged as coming from the chart preview, that measured charts changed, which
        /// is where pagination normally happens. A placeholder with no pages is paginated right
        /// away with a height of 0.
        /// </summary>
        private async Task ApplyMeasuredChartFromChartProperty(bool showProgress = false)
        {
            MeasuredChart = FormsMeasuredChart.MeasureChart(Chart, FormsApp.ChartCustomizations, HighlightedSectionId, IsLooping);

            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Horizontal)
            {
                // Horizontal layouts bind to the nested sections path, so that path is raised
                // explicitly.
                RaisePropertyChanged($"{nameof(MeasuredChart)}.{nameof(MeasuredChart.MeasuredSections)}");
            }

            App.Messenger.Send(new MeasuredChartsUpdatedMessage(MeasuredChartUpdatedMessageSource.ChartPreview)
            {
                ShowProgress = showProgress
            });

            if (MeasuredChart.IsPlaceholder && (ChartPages == null || ChartPages.Count == 0))
            {
                // measureChart is false, which keeps SetChartPages from calling back into this
                // method.
                await SetChartPages(0, false);
            }
        }

        /// <summary>
        /// Refuses while offline, and refuses in the setlist builder when the current setlist is a
        /// demo. Otherwise it sends a request with the chart and the key currently chosen in the
        /// settings; the key ID falls back to 0 when none is set. The target setlist ID is set only
        /// inside the setlist builder.
        /// </summary>
        private async Task AddToSetlistAsync()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineAddSetlistSongsText,
                                                              AppResources.OfflineChartBuilderMessageText,
                                                              "OK");
                return;
            }

            if (IsInSetlistBuilder && Setlist.IsDemoSetlist)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.DemoModeAddingSongsMessageText,
                                                              AppResources.DemoModeAddingSongsText,
                                                              AppResources.GotItText);
                return;
            }

            var message = new AddSongToSetlistRequestMessage(Chart, ChartSettingsViewModel.CurrentKeyID.GetValueOrDefault(), ChartSettingsViewModel.CurrentKey);
            if (IsInSetlistBuilder)
            {
                message.SetlistID = Setlist.ID;
            }
            App.Messenger.Send(message);
        }

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync();
        }

        /// <summary>
        /// Async void, so the try/catch is the only place its errors are handled, including the
        /// exception thrown on a failed lookup. A newer version reinitializes the chart: with
        /// original v3, a returned v5 reloads. An equal version with unchanged selections tells the
        /// user that no updates exist.
        /// </summary>
        private async void HandleCheckForChartUpdatesMessage(CheckForChartUpdatesMessage message)
        {
            try
            {
                if (!App.Connectivity.IsConnected)
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
                                                                  AppResources.OfflineSupportMessageText,
                                                                  "OK");
                    return;
                }

                await RunIsBusyTaskAsync(async () =>
                {
                    BusyMessage = AppResources.CheckingForChartUpdatesText;

                    var chartResult = await ChartService.GetChartFromApiAsync(_originalChart.ChartType,
                                                                              _originalChart.IsPlaceholder,
                                                                              _originalChart.ChartLanguageID,
                                                                              _originalChart.SongID);
                    // Selection values are captured before the refresh, so comparing them
                    // afterwards shows whether the selections themselves changed.
                    var originalChartSelections = ChartSettingsViewModel.ChartSelections.Select(c => c.Value).ToList();
                    await ChartSettingsViewModel.RefreshChartSelections(false);
                    var chartsUpdated = !originalChartSelections.SequenceEqual(ChartSettingsViewModel.ChartSelections.Select(c => c.Value).ToList());

                    // The selections have already been refreshed at this point, even when the
                    // lookup failed.
                    if (!chartResult.IsSuccess || chartResult.Payload == null)
                        throw new Exception($"Error checking for chart updates, message={chartResult.Message}.");

                    if (_originalChart.Version < chartResult.Payload.Version)
                        await InitializeChartAsync(chartResult.Payload);
                    else if (!chartsUpdated)
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.NoChartUpdatesAvailableText,
                                                                      AppResources.CheckForChartUpdatesText,
                                                                      AppResources.OKText);
                }, null, true);
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Error checking for chart updates.");

                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ErrorCheckingForChartUpdatesText,
                                                              AppResources.CheckForChartUpdatesText,
                                                              AppResources.OKText);
            }
        }

        /// <summary>
        /// Reinitializes from the currently transposed Chart while keeping the key, and shows the
        /// deletion notice at the same time; that Chart becomes the new _originalChart.
        /// </summary>
        private async void ChartSettingsViewModel_SelectedChartSelectionDeleted()
        {
            await Task.WhenAll(
                InitializeChartAsync(Chart, true),
                App.UserNotifier.ShowOptionsDialogAsync(AppResources.CurrentPdfDeletedMessageText, null, "OK")
            );
        }

        #endregion Methods - Private
    }
}
