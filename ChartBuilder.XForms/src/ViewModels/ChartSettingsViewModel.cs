/*
 * Keeps the per-chart choices a user makes for a chart or a setlist song (key and capo fret,
 * language, chart selection among PDFs and ChordPro, annotation version and arrangement) and
 * stores them in a ChartAttributeSettings record that is read from and saved through
 * IChartSettingsService. InitializeAsync loads or creates that record, applies its key, then fills
 * the annotation, chart-selection and arrangement lists in that order. SaveSettings later compares
 * the on-screen choices with the record and with the last committed selections, saves what changed
 * and raises ChartSettingsUpdated. Messenger handlers keep the lists and the record in step while
 * the instance lives, and Dispose unregisters them. Many list and selection updates are queued
 * with Device.BeginInvokeOnMainThread so bound views receive them in order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;

using static ChartBuilder.Core.App;
using static ChartBuilder.XForms.FormsApp;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Builds on ChartSettingsViewModelBase and overrides its ChangeKey, OnConnectivityChanged,
    /// ResetAsync and Dispose; the key itself is set through the inherited ApplyKey, and this class
    /// adds capo frets, languages and the selection lists around it.
    /// </summary>
    public class ChartSettingsViewModel : ChartSettingsViewModelBase, IChartSettingsViewModel
    {
        private readonly IChartSettingsService _chartSettingsService;
        private readonly IChartService _chartService;

        /// <summary>
        /// Fret number held as a string, so it is compared with FretViewModel.Value and with
        /// Fret.ToString() of CapoTable entries.
        /// </summary>
        private string _selectedFret;
        /// <summary>
        /// Null until InitializeAsync runs; several members dereference it without a check, while
        /// ResetAsync and RefreshChartSelections test for null first.
        /// </summary>
        private Chart _chart;
        /// <summary>
        /// Null when the chart is shown outside a setlist; it is only replaced when InitializeAsync
        /// decides to reinitialize.
        /// </summary>
        private SetlistSong _setlistSong;
        /// <summary>
        /// The settings record that is edited in place and handed to the service for saving; most
        /// handlers assume it is already loaded.
        /// </summary>
        private ChartAttributeSettings _chartSettings;
        /// <summary>
        /// Key signature as of the last initialization or save; ResetAsync re-applies it to discard
        /// an unsaved key change.
        /// </summary>
        private string _savedFullKeySignature;
        /// <summary>
        /// Last committed chart selection. SaveSettings compares against it, ResetAsync restores
        /// it, and RefreshChartSelections treats a null value or a Value below 1 as having no PDF
        /// to look up.
        /// </summary>
        private ISelectableOption<int> _lastSelectedChartSelectionOption;
        /// <summary>
        /// Last committed arrangement; used by SaveSettings to detect a change, by ResetAsync to
        /// restore, and by OnArrangementChanged to revert in demo mode.
        /// </summary>
        private ISelectableOption<int> _lastSelectedArrangement;
        /// <summary>
        /// When true, choosing any arrangement other than the default one is reverted and a
        /// restriction dialog is shown.
        /// </summary>
        private bool _isDemoMode;

        /// <summary>
        /// Raised from the Task.Run body of SaveSettings, so handlers run off the UI thread, and
        /// only when the chart selection, key or language changed.
        /// </summary>
        public event EventHandler<ChartSettingsUpdatedEventArgs> ChartSettingsUpdated;
        /// <summary>
        /// Raised by RefreshChartSelections when the remembered PDF no longer appears in the
        /// refreshed list.
        /// </summary>
        public event Action SelectedChartSelectionDeleted;

        /// <summary>
        /// Registers five Messenger handlers that hold a reference to this instance; Dispose must
        /// be called to remove them.
        /// </summary>
        public ChartSettingsViewModel(ITransposerService transposerService, IReferenceDataService referenceDataService, IChartSettingsService chartSettingsService,
            IChartService chartService)
            : base(transposerService, referenceDataService)
        {
            _chartSettingsService = chartSettingsService;
            _chartService = chartService;
            Languages = new List<LanguageViewModel>();

            // NoCapoSelected starts true so CapoKey and CapoFret stay null until RefreshFrets has
            // built the fret list.
            ShouldShowOriginalKey = true;
            NoCapoSelected = true;

            // The lambda passes the tapped language straight to SelectLanguage, which marks items
            // by ID.
            SelectLanguageCommand = new RelayCommand<LanguageViewModel>((l) => SelectLanguage(l));
            SelectFretCommand = new RelayCommand<FretViewModel>(SelectFret);
            SelectNoCapoCommand = new RelayCommand(SelectNoCapo);
            // A manual refresh forces a server fetch; RefreshChartSelections catches and logs its
            // own exceptions, so the async lambda does not surface them.
            RefreshChartSelectionsCommand = new RelayCommand(async () => await RefreshChartSelections(forceUpdate: true));
            CheckForChartUpdatesCommand = new RelayCommand(CheckForChartUpdates);
            ArrangementsDisabledCommand = new RelayCommand(ArrangementsDisabledPressed);

            Messenger.Register<AnnotationUpdatedMessage>(this, HandleAnnotationUpdatedMessage);
            Messenger.Register<AnnotationsUpdatedMessage>(this, HandleAnnotationsUpdatedMessage);
            Messenger.Register<RehearsalMixSettingsChangedMessage>(this, HandleRehearsalMixSettingsChangedMessage);

            Messenger.Register<ArrangementUpdatedMessage>(this, HandleArrangementUpdatedMessage);
            Messenger.Register<ArrangementsUpdatedMessage>(this, HandleArrangementsUpdatedMessage);
        }

        /// <summary>
        /// Loads or resets everything for the given chart. When the same song is opened again and
        /// no reset is forced, only the chart reference, demo flag, arrangement visibility and
        /// languages are refreshed, keeping the user's unsaved choices.
        /// </summary>
        public async Task InitializeAsync(Chart chart, SetlistSong setlistSong = null, IEnumerable<AnnotationListItem> annotations = null,
                                          IEnumerable<Pdf> pdfs = null, IEnumerable<ArrangementListItem> arrangements = null,
                                          int? selectedPdfID = null, bool isDemoMode = false, bool forceInitialization = false,
                                          bool showArrangementSelection = true)
        {
            ShowArrangementSelection = showArrangementSelection;

            // Songs are compared by SongID; when a setlist song is passed, its ID must also match
            // the previous one, so the same song from two setlist entries still reinitializes.
            // Without a setlist song only the SongID is compared.
            var isSameChartSong = chart.SongID == _chart?.SongID;
            if (isSameChartSong && setlistSong != null)
                isSameChartSong = setlistSong.ID == _setlistSong?.ID;

            // These two are updated even when the rest of the initialization is skipped.
            _chart = chart;
            _isDemoMode = isDemoMode;

            //Do not refresh the chart settings if it's the same chart song, otherwise reset
            if (!isSameChartSong || forceInitialization || _chartSettings == null)
            {
                //Initialize Chart Settings and Keys
                if (setlistSong == null)
                    base.Initialize(chart);
                else
                    base.Initialize(setlistSong);

                // Stored before the settings lookup because GetChartSettingsID and GetDefault
                // receive this field rather than the parameter.
                _setlistSong = setlistSong;

                // A setlist song carries its own key; otherwise the chart's original key is the
                // starting point.
                var currentKeyID = setlistSong == null ? _chart.OriginalKeyID : _setlistSong.KeyID;
                var currentKey = setlistSong == null ? _chart.OriginalKey : _setlistSong.Key;

                // The service derives which record belongs to this chart or setlist song; GetAsync
                // returns null when none is stored yet.
                int chartSettingsID = _chartSettingsService.GetChartSettingsID(_chart, _setlistSong);
                _chartSettings = await _chartSettingsService.GetAsync(chartSettingsID);

                // Three cases: no stored record creates a default one; a record whose OriginalKey
                // still equals the incoming key keeps the user's transposed CurrentKey; otherwise
                // the source key changed since saving, so the record is reset to the new key with
                // no capo and saved. Example: a record saved with OriginalKey G for a setlist song
                // now in A is reset to A.
                if (_chartSettings == null)
                    //Create new chart settings
                    _chartSettings = _chartSettingsService.GetDefault(_chart, _setlistSong);
                else if (currentKey == _chartSettings.OriginalKey)
                    currentKey = _chartSettings.CurrentKey;
                else
                    await ResetChartSettingsAfterKeyChange(currentKeyID, currentKey);

                // Hands the record to the inherited CurrentChartSettings property before any key
                // is applied.
                CurrentChartSettings = _chartSettings;

                // ChordPro content returns here, so its key is not applied, the annotation, PDF
                // and arrangement lists are not filled and InitializeLanguages below is not
                // reached.
                if ((setlistSong?.ContentType ?? chart.ChartType) == ChartContentType.ChordPro)
                    return;

                // Applies the key and the stored capo key through the base class, then remembers
                // the resulting signature for ResetAsync.
                ApplyKey(currentKey, _chartSettings.CurrentCapoKey);
                _savedFullKeySignature = FullKeySignature;

                // A setlist chart shows the capo key when one is stored and the current key
                // otherwise.
                if (chart is SetlistChart setlistChart)
                    setlistChart.Key = string.IsNullOrEmpty(_chartSettings.CurrentCapoKey)
                        ? _chartSettings.CurrentKey
                        : _chartSettings.CurrentCapoKey;

                //The annotations are set before the pdf selections because the chart selection depends on
                //the annotations existing
                SetAnnotations(annotations);
                // Runs after SetAnnotations, as the comment above requires; the placeholder flag
                // controls whether ChordPro can be chosen.
                SetPdfs(pdfs, selectedPdfID, chart.IsPlaceholder);
                // The setlist song's ArrangementID, when present, picks the initial arrangement.
                SetArrangements(arrangements, setlistSong?.ArrangementID);
            }

            //Initialize Languages
            InitializeLanguages();
        }
        /// <summary>
        /// Builds the chart-selection list from the PDFs plus a ChordPro option, picks the option
        /// matching selectedID, and publishes the lists on the main thread. A null list leaves
        /// everything unchanged; an empty list clears the selections.
        /// </summary>
        public void SetPdfs(IEnumerable<Pdf> pdfs, int? selectedID, bool isPlaceholder)
        {
            if (pdfs == null)
                return;

            // Set to true in the non-empty branch and false otherwise before being applied to
            // PdfChartAvailable below.
            var pdfChartAvailable = false;

            ObservableCollection<ISelectableOption<int>> chartSelections;
            ObservableCollection<ISelectableOption<int>> originalChartSelections;
            ISelectableOption<int> chartSelection;

            if (pdfs.Any())
            {
                pdfChartAvailable = true;

                // Online, every option is available; offline, only non-PDF options and downloaded
                // PDFs are.
                bool IsAvailable(ChartSelectionOption o) => Connectivity.IsConnected || o.Type != ChartSelectionType.PDF || o.IsDownloaded;

                // Each PDF becomes an unselected PDF option keyed by its ID.
                var newSelections = pdfs.Select(p => new ChartSelectionOption(p.ID, p.Title, false, p.IsDownloaded, ChartSelectionType.PDF))
                                        .ToList();

                //chordPro should be disabled for placeholder
                var chordPro = ChartSelectionOption.ChordPro;
                // The ChordPro option stays in the list for placeholders but is disabled, as the
                // comment above says.
                chordPro.IsEnabled = !isPlaceholder;
                newSelections.Add(chordPro);

                //Select the selection that matches the previously selected one to the chart
                var matchingSelection = newSelections.FirstOrDefault(o => o.Value == selectedID && IsAvailable(o));
                //If there's no selection yet, that means this is a fresh chart; in this case, we want to 
                //show the default selection the first time
                if (matchingSelection == null)
                {
                    // Fallback when selectedID matches no available option, for example a PDF that
                    // is not downloaded while offline. Placeholders get the Select option plus a
                    // NoneInKey entry at the front; other charts fall back to ChordPro.
                    if (isPlaceholder)
                    {
                        matchingSelection = ChartSelectionOption.Select;
                        newSelections.Insert(0, ChartSelectionOption.NoneInKey);
                    }
                    else
                    {
                        matchingSelection = chordPro;
                    }
                }

                // Recorded as the committed selection so SaveSettings does not treat it as a user
                // change.
                _lastSelectedChartSelectionOption = matchingSelection;
                // Keeps every option, including unavailable ones, so FilterChartSelections can
                // restore them when connectivity returns.
                originalChartSelections = newSelections.Cast<ISelectableOption<int>>().AsObservableCollection();
                // Only available options are shown.
                chartSelections = newSelections.Where(IsAvailable).Cast<ISelectableOption<int>>().AsObservableCollection();
                chartSelection = matchingSelection;
            }
            else
            {
                // With no PDFs both collections share one empty instance and the selection falls
                // back to Select.
                pdfChartAvailable = false;
                chartSelections = new ObservableCollection<ISelectableOption<int>>();
                originalChartSelections = chartSelections;
                chartSelection = ChartSelectionOption.Select;
            }

            //Need to set the backing fields on the main thread, otherwise the UI won't update correctly.
            //Sequence is important, so BeginInvoke is used instead of RunOnMainThread which will set the 
            //flags in the wrong order
            Device.BeginInvokeOnMainThread(() =>
            {
                // ChartSelections must be set before ChartSelection, because the ChartSelection
                // setter ignores values while ChartSelections is null and marks IsSelected on the
                // items in that list.
                PdfChartAvailable = pdfChartAvailable;
                ChartSelections = chartSelections;
                _originalChartSelections = originalChartSelections;
                ChartSelection = chartSelection;

                // Persists the resolved selection when it differs from the record; SaveAsync is
                // started without being awaited.
                if (_chartSettings != null && _chartSettings.ChartSelectionID != chartSelection.Value)
                {
                    _chartSettings.ChartSelectionID = chartSelection.Value;
                    _chartSettingsService.SaveAsync(_chartSettings);
                }
            });
        }

        /// <summary>
        /// After the base class reacts, the visible selections are re-filtered from the full list.
        /// </summary>
        protected override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();
            FilterChartSelections();
        }

        /// <summary>
        /// Rebuilds the visible list from _originalChartSelections; each item is cast to
        /// ChartSelectionOption. Offline, only items whose IsDownloaded is true remain.
        /// </summary>
        private void FilterChartSelections()
        {
            ChartSelections = Connectivity.IsConnected
                ? _originalChartSelections.AsObservableCollection()
                : _originalChartSelections.Where(x => ((ChartSelectionOption)x).IsDownloaded).AsObservableCollection();
        }

        /// <summary>
        /// Rebuilds the annotation list on the main thread with the None option first, then the
        /// given annotations newest ID first, selects the current one and broadcasts it.
        /// </summary>
        public void SetAnnotations(IEnumerable<AnnotationListItem> annotations)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AnnotationVersions = new ObservableCollection<ISelectableOption<int>>()
                {
                    new SelectableOption<int>(AnnotationsViewModel.NONE_ANNOTATION_OPTION_ID, AppResources.NoneText)
                };

                // A null list still leaves the None option, so SelectCurrentAnnotation always has
                // a first item to fall back to.
                if (annotations != null)
                {
                    foreach (var a in annotations.OrderByDescending(a => a.ID))
                    {
                        AnnotationVersions.Add(new SelectableOption<int>(a.ID, a.Title));
                    }
                }

                // Returns the option immediately while the AnnotationVersion assignment is queued,
                // so the message below carries the chosen value.
                var currentAnnotation = SelectCurrentAnnotation();

                //This will update any annotations listeners, such as the Music Player.
                //If chart selections are updated after the annotations are updated as well, updating the MP would be done twice.
                Messenger.Send(new AnnotationUpdatedMessage(currentAnnotation.Value, currentAnnotation.Title, AnnotationUpdatedMessage.ChangeType.Selected),
                               AnnotationUpdatedMessage.AnnotationsViewModelToken);
            });
        }

        /// <summary>
        /// A null list leaves the arrangements unchanged; otherwise the list is rebuilt and the
        /// arrangement with the given ID, or the first one, is selected. At least one arrangement
        /// is expected, since First throws on an empty list.
        /// </summary>
        private void SetArrangements(IEnumerable<ArrangementListItem> arrangements, int? arrangementID)
        {
            if (arrangements == null)
                return;

            Arrangements = arrangements.Select(a => new SelectableOption<int>(a.ID, a.Title)).AsObservableCollection<ISelectableOption<int>>();
            Arrangement = Arrangements.FirstOrDefault(x => x.Value == arrangementID) ?? Arrangements.First();

            // Marks the initial arrangement as committed so SaveSettings does not report it as a
            // change.
            _lastSelectedArrangement = Arrangement;
        }

        /// <summary>
        /// Removes every handler registered in the constructor and clears the inherited settings
        /// property.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Messenger.Unregister<AnnotationUpdatedMessage>(this, HandleAnnotationUpdatedMessage);
            Messenger.Unregister<AnnotationsUpdatedMessage>(this, HandleAnnotationsUpdatedMessage);
            Messenger.Unregister<RehearsalMixSettingsChangedMessage>(this, HandleRehearsalMixSettingsChangedMessage);

            Messenger.Unregister<ArrangementUpdatedMessage>(this, HandleArrangementUpdatedMessage);
            Messenger.Unregister<ArrangementsUpdatedMessage>(this, HandleArrangementsUpdatedMessage);

            CurrentChartSettings = null;
        }

        #region Interface Implementation

        /// <summary>
        /// Discards unsaved choices by restoring the last committed chart selection, arrangement,
        /// annotation, language and key. Any exception is logged and the returned task still
        /// completes.
        /// </summary>
        public override Task ResetAsync()
        {
            try
            {
                if (_chart != null)
                {
                    ChartSelection = _lastSelectedChartSelectionOption;
                    Arrangement = _lastSelectedArrangement;
                    SelectCurrentAnnotation();
                    InitializeLanguages();

                    // Reconstructs the same comparison values SaveSettings uses: capo key as an
                    // empty string when no capo is chosen. If FullKeySignature matches no
                    // reference key, the dereference below throws and is logged by the catch.
                    var selectedKeyFromCapo = ReferenceKeys.FirstOrDefault(k => k.Name == FullKeySignature);
                    var selectedCapoFromKey = NoCapoSelected ? String.Empty : CapoKey;
                    var capoKey = NoCapoSelected ? selectedKeyFromCapo.Name : CapoKey;
                    var keyID = selectedKeyFromCapo.ID;

                    // Only when the on-screen key or capo differs from the record is the saved
                    // signature re-applied with the record's capo key.
                    var resetKeys = (_chartSettings.CurrentCapoKey != selectedCapoFromKey || _chartSettings.CurrentKey != capoKey) ||
                                        _chartSettings.CurrentKeyID != keyID;

                    if (resetKeys)
                    {
                        ApplyKey(_savedFullKeySignature, _chartSettings.CurrentCapoKey);
                    }
                }
            }
            catch (Exception e)
            {
                Logger().Error(e, "Error on resetting Chart Settings");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the loaded record without a service call when the ID matches either its
        /// SetlistSongID or its ChartID; any other ID is fetched from the service.
        /// </summary>
        public Task<ChartAttributeSettings> GetSettingsAsync(int chartSettingsID)
        {
            bool cachedMatch = _chartSettings != null && (_chartSettings.SetlistSongID == chartSettingsID || _chartSettings.ChartID == chartSettingsID);

            return cachedMatch
                ? Task.FromResult(_chartSettings)
                : _chartSettingsService.GetAsync(chartSettingsID);
        }

        /// <summary>
        /// Changes the record's chart selection in memory only when the ID is present in the
        /// visible ChartSelections; nothing is saved.
        /// </summary>
        public void UpdateChartSelectionSettingWithoutSaving(int chartSelectionID)
        {
            var matchingSelection = ChartSelections.FirstOrDefault(c => c.Value == chartSelectionID);

            if (matchingSelection != null)
                _chartSettings.ChartSelectionID = chartSelectionID;
        }

        #endregion

        #region Properties

        public ICommand SelectLanguageCommand { get; }
        public ICommand SelectFretCommand { get; }
        public ICommand SelectNoCapoCommand { get; }
        public ICommand RefreshChartSelectionsCommand { get; }
        public ICommand RefreshAnnotationsCommand { get; }
        public ICommand CheckForChartUpdatesCommand { get; }
        public ICommand ArrangementsDisabledCommand { get; }

        /// <summary>
        /// Full list of chart selections including ones hidden while offline; exposed as a private
        /// property so changes still raise PropertyChanged.
        /// </summary>
        private ObservableCollection<ISelectableOption<int>> _originalChartSelectionsField = new ObservableCollection<ISelectableOption<int>>();
        private ObservableCollection<ISelectableOption<int>> _originalChartSelections
        {
            get => _originalChartSelectionsField;
            set { if (Equals(_originalChartSelectionsField, value)) return; _originalChartSelectionsField = value; RaisePropertyChanged(); }
        }

        private ObservableCollection<ISelectableOption<int>> _annotationVersions;
        /// <summary>
        /// First entry is the None option; user annotations follow newest first.
        /// </summary>
        public ObservableCollection<ISelectableOption<int>> AnnotationVersions
        {
            get => _annotationVersions;
            private set { if (Equals(_annotationVersions, value)) return; _annotationVersions = value; RaisePropertyChanged(); }
        }

        private ObservableCollection<ISelectableOption<int>> _chartSelections;
        public ObservableCollection<ISelectableOption<int>> ChartSelections
        {
            get => _chartSelections;
            private set { if (Equals(_chartSelections, value)) return; _chartSelections = value; RaisePropertyChanged(); }
        }

        private ObservableCollection<ISelectableOption<int>> _arrangements;
        public ObservableCollection<ISelectableOption<int>> Arrangements
        {
            get => _arrangements;
            private set { if (Equals(_arrangements, value)) return; _arrangements = value; RaisePropertyChanged(); }
        }

        private ISelectableOption<int> _annotationVersion;
        /// <summary>
        /// Null values are ignored, and so is any value while AnnotationVersions is null. Otherwise
        /// each option's IsSelected is set by comparing Value.
        /// </summary>
        public ISelectableOption<int> AnnotationVersion
        {
            get => _annotationVersion;
            set
            {
                if (Equals(_annotationVersion, value))
                    return;

                if (value != null && AnnotationVersions != null)
                {
                    _annotationVersion = value;
                    RaisePropertyChanged();

                    foreach (var a in AnnotationVersions)
                    {
                        a.IsSelected = a.Value == value.Value;
                    }
                }
            }
        }

        private ISelectableOption<int> _chartSelection;
        /// <summary>
        /// Ignored for null or while ChartSelections is null. Switching to an option with a
        /// different Value first resets the annotation to None, then stores the value, notifies the
        /// dependent properties and lets OnChartSelectionChanged drop the capo for PDFs.
        /// </summary>
        public ISelectableOption<int> ChartSelection
        {
            get => _chartSelection;
            set
            {
                if (Equals(_chartSelection, value))
                    return;

                if (value != null && ChartSelections != null)
                {
                    if (_chartSelection?.Value != value.Value)
                        ResetAnnotationVersion();

                    _chartSelection = value;
                    RaisePropertyChanged(nameof(PdfChartSelected));
                    RaisePropertyChanged(nameof(ShowCapoSelection));
                    RaisePropertyChanged(nameof(ChartSelectionID));
                    OnChartSelectionChanged();
                    RaisePropertyChanged();

                    // Marks items by Value, so a matching option from a rebuilt list is
                    // highlighted even if it is a different instance.
                    foreach (var a in ChartSelections) a.IsSelected = a.Value == value.Value;
                }
            }
        }

        private ISelectableOption<int> _arrangement;
        /// <summary>
        /// Ignored for null or while Arrangements is null. OnArrangementChanged may set this
        /// property again to revert in demo mode, so the setter can re-enter itself.
        /// </summary>
        public ISelectableOption<int> Arrangement
        {
            get => _arrangement;
            set
            {
                if (Equals(_arrangement, value))
                    return;

                if (value != null && Arrangements != null)
                {
                    _arrangement = value;

                    OnArrangementChanged();
                    RaisePropertyChanged(nameof(Arrangement));

                    // Unlike the other lists, arrangement items are marked by reference, so only
                    // the exact stored instance is highlighted.
                    foreach (var a in Arrangements) a.IsSelected = a == _arrangement;
                }
            }
        }

        /// <summary>
        /// Language options appear only for non-placeholder charts of that chart type that offer
        /// more than one language.
        /// </summary>
        public bool ShouldShowLanguageOptions => _chart != null && _chart.ChartType == ChartContentType.DralalioChart &&
                                                 !_chart.IsPlaceholder && _chart.Languages.Count > 1;

        private List<FretViewModel> _frets;
        public List<FretViewModel> Frets
        {
            get => _frets;
            private set { if (Equals(_frets, value)) return; _frets = value; RaisePropertyChanged(); }
        }

        private List<LanguageViewModel> _languages;
        public List<LanguageViewModel> Languages
        {
            get => _languages;
            private set { if (Equals(_languages, value)) return; _languages = value; RaisePropertyChanged(); }
        }

        private LanguageViewModel _selectedLanguage;
        public LanguageViewModel SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (Equals(_selectedLanguage, value))
                    return;

                _selectedLanguage = value;
                RaisePropertyChanged();
            }
        }

        public int? CurrentKeyID => _chartSettings?.CurrentKeyID;
        public string CurrentKey => _chartSettings?.CurrentKey;
        /// <summary>
        /// Null with no capo or no key. Otherwise finds the CapoTable entry whose key name equals
        /// FullKeySignature and returns the Key of its fret entry whose Fret string equals
        /// SelectedFret; for SelectedFret "2" that is the entry with Fret 2.
        /// </summary>
        public string CapoKey
        {
            get
            {
                if (NoCapoSelected || String.IsNullOrEmpty(FullKeySignature))
                    return null;

                var key = CapoTable.Keys?.FirstOrDefault(k => k.Name == FullKeySignature);
                return key == null ? null : CapoTable[key].FirstOrDefault(c => c.Fret.ToString() == SelectedFret).Key;
            }
        }

        /// <summary>
        /// Same lookup as CapoKey but returns the fret number.
        /// </summary>
        public int? CapoFret
        {
            get
            {
                if (NoCapoSelected || String.IsNullOrEmpty(FullKeySignature))
                    return null;

                var key = CapoTable.Keys?.FirstOrDefault(k => k.Name == FullKeySignature);
                return key == null ? null : CapoTable[key]?.FirstOrDefault(c => c?.Fret.ToString() == SelectedFret).Fret;
            }
        }

        /// <summary>
        /// Clears IsSelected on every fret and marks the one whose Value equals the new value.
        /// Frets must already be built, and Single requires exactly one match. Setting the same
        /// value returns before touching Frets.
        /// </summary>
        public string SelectedFret
        {
            get => _selectedFret;
            set
            {
                if (String.Equals(_selectedFret, value))
                    return;

                _selectedFret = value;
                RaisePropertyChanged(nameof(CapoKey));
                RaisePropertyChanged(nameof(CapoFret));
                RaisePropertyChanged();

                foreach (var f in Frets)
                {
                    f.IsSelected = false;
                }

                if (!String.IsNullOrEmpty(_selectedFret))
                {
                    var selectedFret = Frets?.Single(x => x.Value == _selectedFret);
                    selectedFret.IsSelected = true;
                }
            }
        }

        private bool _pdfChartAvailable;
        public bool PdfChartAvailable
        {
            get => _pdfChartAvailable;
            private set
            {
                if (_pdfChartAvailable == value)
                    return;

                _pdfChartAvailable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Notifies CapoKey and CapoFret because both return null while this is true.
        /// </summary>
        private bool _noCapoSelected;
        public bool NoCapoSelected
        {
            get => _noCapoSelected;
            private set
            {
                if (_noCapoSelected == value)
                    return;

                _noCapoSelected = value;
                RaisePropertyChanged(nameof(CapoKey));
                RaisePropertyChanged(nameof(CapoFret));
                RaisePropertyChanged();
            }
        }

        private bool _isRefreshingChartSelections;
        public bool IsRefreshingChartSelections
        {
            get => _isRefreshingChartSelections;
            private set
            {
                if (_isRefreshingChartSelections == value)
                    return;

                _isRefreshingChartSelections = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Casts the selection to ChartSelectionOption; with no selection the comparison is with
        /// null and yields false.
        /// </summary>
        public bool PdfChartSelected => ((ChartSelectionOption)ChartSelection)?.Type == ChartSelectionType.PDF;

        /// <summary>
        /// Capo choice is hidden for PDFs, since a PDF's key cannot change through the capo.
        /// </summary>
        public bool ShowCapoSelection => ShowKeySelection && !PdfChartSelected;

        private bool _showArrangementSelection;
        public bool ShowArrangementSelection
        {
            get => _showArrangementSelection;
            private set
            {
                if (_showArrangementSelection == value) return;

                _showArrangementSelection = value;
                RaisePropertyChanged();
            }
        }

        public bool CanSaveNamedArrangements => CurrentAccount.SubscriptionState.CanSaveNamedArrangements;

        /// <summary>
        /// Zero when nothing is selected.
        /// </summary>
        public int ChartSelectionID => ChartSelection?.Value ?? 0;

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the language list from reference languages whose ID appears on the chart and
        /// selects the chart's own language. If no chart language matches ChartLanguageID the list
        /// is left as is; ShouldShowLanguageOptions is re-notified in every case.
        /// </summary>
        private void InitializeLanguages()
        {
            var defaultLanguageID = _chart.Languages.FirstOrDefault(l => l.ChartLanguageID == _chart.ChartLanguageID)?.ID ?? 0;
            if (defaultLanguageID != 0)
            {
                var languageIDsFromChart = _chart.Languages.Select(l => l.ID).ToList();
                var languagesResult = ReferenceDataService.GetLanguages();

                var viewModels = new List<LanguageViewModel>();

                if (languagesResult.IsSuccess)
                {
                    var languages = languagesResult.Payload;
                    var songLanguages = languages.Where(l => languageIDsFromChart.Contains(l.ID))
                                                 .Select(l => new LanguageViewModel(l));
                    viewModels.AddRange(songLanguages);

                    // A new view model rather than one from the list; SelectLanguage matches by
                    // ID, so the list item is still marked. Single requires the default language
                    // to be in the reference data.
                    var language = new LanguageViewModel(languages.Single(k => k.ID == defaultLanguageID));
                    Languages = viewModels;

                    SelectLanguage(language);
                }
                else
                {
                    Logger().Error($"Failed to fetch languages: {languagesResult.Message}");
                }
            }

            RaisePropertyChanged(nameof(ShouldShowLanguageOptions));
        }

        /// <summary>
        /// Rebuilds the fret list for a key and selects the fret of the given capo key. An empty
        /// key, or one not in CapoTable, leaves everything unchanged.
        /// </summary>
        private void RefreshFrets(string initialKey, string initialCapoKey)
        {
            if (string.IsNullOrEmpty(initialKey))
                return;

            var key = CapoTable.Keys?.SingleOrDefault(k => k.Name == initialKey);
            if (key != null)
            {
                // Cleared before Frets is replaced so marks on the old list are removed; while it
                // is still null the setter returns early, so the first call does not need an
                // existing list.
                SelectedFret = null;
                Frets = CapoTable[key].Select(c => new FretViewModel(c.Key, c.Fret.ToString())).ToList();

                // An empty or null capo key means no capo; the frets are still listed so the user
                // can pick one.
                NoCapoSelected = string.IsNullOrEmpty(initialCapoKey);

                if (NoCapoSelected)
                    return;

                // A capo key not offered for this key is logged and treated as no capo.
                var capo = CapoTable[key].SingleOrDefault(x => x.Key == initialCapoKey);
                if (capo != null)
                {
                    SelectedFret = capo.Fret.ToString();
                }
                else
                {
                    Logger().Error("Invalid capo key " + initialCapoKey + " for key " + initialKey);
                    NoCapoSelected = true;
                }
            }
        }

        private void SelectFret(FretViewModel selectedFret)
        {
            // A null fret view model means no capo, the same as SelectNoCapo.
            ChangeKey(selectedFret?.Key);
        }

        private void SelectNoCapo()
        {
            ChangeKey(null);
        }

        /// <summary>
        /// Keeps the current full key and only rebuilds the frets around the new capo key.
        /// </summary>
        protected override void ChangeKey(string capoKey)
        {
            RefreshFrets(FullKeySignature, capoKey);
        }

        /// <summary>
        /// Commits the on-screen choices. The key lookups run on the calling thread; the rest runs
        /// in Task.Run, updates the record and committed selections, saves once if needed and
        /// raises ChartSettingsUpdated for chart-selection, key or language changes.
        /// </summary>
        public void SaveSettings()
        {
            var currentKey = ReferenceKeys?.FirstOrDefault(k => k.Name == FullKeySignature);
            var capoKey = ReferenceKeys?.FirstOrDefault(k => k.Name == CapoKey);

            KeyChange keyChange = null;
            LanguageChange languageChange = null;

            Task.Run(() =>
            {
                var shouldSave = false;
                int? selectedChartSelectionID = null;

                // Negative selection values are never committed; otherwise a change from the
                // committed option is written to the record and reported in the event.
                if (ChartSelection.Value >= 0 && _lastSelectedChartSelectionOption?.Value != ChartSelection.Value)
                {
                    shouldSave = true;
                    selectedChartSelectionID = _chartSettings.ChartSelectionID = ChartSelection.Value;
                    _lastSelectedChartSelectionOption = ChartSelection;
                }

                // An annotation change is saved and broadcast to listeners but is not part of the
                // event below.
                if (_chartSettings.CurrentAnnotationID != AnnotationVersion.Value)
                {
                    shouldSave = true;
                    _chartSettings.CurrentAnnotationID = AnnotationVersion.Value;

                    //This will update any annotations listeners, such as the Music Player.
                    Messenger.Send(new AnnotationUpdatedMessage(_chartSettings.CurrentAnnotationID, null, AnnotationUpdatedMessage.ChangeType.Selected),
                                   AnnotationUpdatedMessage.AnnotationsViewModelToken);
                }

                // An arrangement change only updates the committed arrangement and is broadcast;
                // it is not written to the record here.
                if (Arrangement !=  null && Arrangement.Value >= 0 && Arrangement.Value != _lastSelectedArrangement.Value)
                {
                    _lastSelectedArrangement = Arrangement;
                    Messenger.Send(new ArrangementUpdatedMessage(Arrangement.Value, Arrangement.Title, ArrangementUpdatedMessage.ChangeType.Selected),
                                   ArrangementUpdatedMessage.ArrangementsViewModelToken);
                }

                if (currentKey != null)
                {
                    // No capo is stored as an empty string, the same form
                    // ResetChartSettingsAfterKeyChange writes.
                    var resolvedCapoKeyAfterSaving = NoCapoSelected
                        ? String.Empty
                        : CapoKey;

                    var keyName = currentKey.Name;
                    var keyID = currentKey.ID;

                    var resetKeys = (_chartSettings.CurrentCapoKey != resolvedCapoKeyAfterSaving || _chartSettings.CurrentKey != keyName) ||
                                        _chartSettings.CurrentKeyID != keyID;

                    if (resetKeys)
                    {
                        _chartSettings.CurrentKeyID = keyID;
                        _chartSettings.CurrentKey = keyName;
                        _chartSettings.CurrentCapoKey = resolvedCapoKeyAfterSaving;

                        CurrentChartSettings = _chartSettings;

                        //Update original key when using setlist songs, this is what allows the user to "select" a key from the 
                        //song detail page
                        if (_setlistSong != null)
                        {
                            // Instructors keep the setlist song's key as the original; other users
                            // make the chosen key the new original.
                            if (CurrentAccount.UserRole == UserRole.instructor)
                            {
                                _chartSettings.OriginalKeyID = _setlistSong.KeyID;
                                _chartSettings.OriginalKey = _setlistSong.Key;
                            }
                            else
                            {
                                _chartSettings.OriginalKeyID = keyID;
                                _chartSettings.OriginalKey = keyName;
                            }
                            // Only the setlist-song path marks the record for saving here; a key
                            // change on a plain chart is still reported through the event below.
                            shouldSave = true;
                        }

                        // Becomes the baseline for ResetAsync.
                        _savedFullKeySignature = FullKeySignature;

                        keyChange = new KeyChange(_chartSettings.CurrentKeyID, FullKeySignature,
                                                  capoKey?.ID, CapoKey, CapoFret);
                    }
                }

                // The save is started without being awaited.
                if (shouldSave)
                    _chartSettingsService.SaveAsync(_chartSettings);

                // A language differing from the chart's current one is reported only when the
                // chart lists it with a non-zero ChartLanguageID; a missing version is reported as
                // 0.
                if (SelectedLanguage != null && _chart.LanguageID != SelectedLanguage.ID)
                {
                    int? chartLanguageID = _chart.Languages?.FirstOrDefault(l => l.ID == SelectedLanguage.ID)?.ChartLanguageID;
                    int? versionForSelectedLanguage = _chart.Languages?.FirstOrDefault(l => l.ID == SelectedLanguage.ID)?.Version;
                    Logger().Trace($"Fetch chart for language! {SelectedLanguage.Abbreviation} ID[{chartLanguageID ?? 0}] version[{versionForSelectedLanguage ?? 0}]");
                    if (chartLanguageID != null && chartLanguageID.Value != 0)
                    {   
                        {
                            languageChange = new LanguageChange((int)chartLanguageID, versionForSelectedLanguage ?? 0);
                        }
                    }
                }

                // Reuses shouldSave to mean the event has something to report; annotation and
                // arrangement changes alone raise no event.
                shouldSave = selectedChartSelectionID != null || keyChange != null || languageChange != null;

                if (shouldSave)
                {
                    var eventArgs = new ChartSettingsUpdatedEventArgs(keyChange, languageChange, selectedChartSelectionID);
                    ChartSettingsUpdated?.Invoke(this, eventArgs);
                }
            });
        }

        /// <summary>
        /// Marks list items by ID, then stores the selection; Languages starts as an empty list
        /// from the constructor.
        /// </summary>
        private void SelectLanguage(LanguageViewModel selectedLanguage)
        {
            foreach (var language in Languages)
            {
                language.IsSelected = language.ID == selectedLanguage.ID;
            }

            SelectedLanguage = selectedLanguage;
        }

        /// <summary>
        /// Minor keys keep only their first letter before the accidental: "Am" with accidental "#"
        /// gives "A#m"; a major key just has the accidental appended. Returns an empty string when
        /// no key is selected.
        /// </summary>
        private String ResolveFullKeySignature()
        {
            if (SelectedKey == null)
            {
                return String.Empty;
            }
            if (SelectedKey.Value.Contains("m"))
            {
                //format minor keys correctly
                return SelectedKey.Value.Substring(0, 1) + KeyAccidental + "m";
            }
            return SelectedKey.Value + KeyAccidental;
        }

        /// <summary>
        /// Select an Annotation Version based on the currently (e.g. last) select Annotation ID.  Annotations
        /// are found in the ChartAttributeSettings table.
        /// </summary>
        private ISelectableOption<int> SelectCurrentAnnotation()
        {
            // Falls back to the first option, the None entry, when the record's annotation is
            // missing; the chosen option is returned before the queued assignment runs.
            var annotationVersion = AnnotationVersions.FirstOrDefault(a => a.Value == _chartSettings?.CurrentAnnotationID) ?? AnnotationVersions.First();

            Device.BeginInvokeOnMainThread(() => AnnotationVersion = annotationVersion);
            return annotationVersion;
        }

        /// <summary>
        /// Dispatches single-annotation changes from other view models; unknown change types are
        /// ignored.
        /// </summary>
        private void HandleAnnotationUpdatedMessage(AnnotationUpdatedMessage message)
        {
            switch (message.Change)
            {
                case AnnotationUpdatedMessage.ChangeType.Added:
                    AnnotationAdded(message.ID, message.Title);
                    break;
                case AnnotationUpdatedMessage.ChangeType.Selected:
                    AnnotationSelected(message.ID);
                    break;
                case AnnotationUpdatedMessage.ChangeType.Renamed:
                    AnnotationRenamed(message.ID, message.Title);
                    break;
                case AnnotationUpdatedMessage.ChangeType.Removed:
                    AnnotationRemoved(message.ID);
                    break;
            }
        }

        private void AnnotationAdded(int id, string title)
        {
            var annotation = new SelectableOption<int>(id, title);
            // Inserted at index 1, after the None option, matching the newest-first order.
            AnnotationVersions.Insert(1, annotation);
        }

        /// <summary>
        /// Selects the given annotation, or None when it is absent, and saves the record only when
        /// the stored annotation changes.
        /// </summary>
        private void AnnotationSelected(int id)
        {
            if (AnnotationVersions == null)
                return;

            if (AnnotationVersions.Any() && (AnnotationVersion == null || AnnotationVersion.Value != id))
            {
                AnnotationVersion = AnnotationVersions.FirstOrDefault(a => a.Value == id) ?? AnnotationVersions.First();

                if (_chartSettings.CurrentAnnotationID != AnnotationVersion.Value)
                {
                    _chartSettings.CurrentAnnotationID = AnnotationVersion.Value;
                    _chartSettingsService.SaveAsync(_chartSettings);
                }
            }
        }

        private void AnnotationRenamed(int id, string title)
        {
            var annotationToRename = AnnotationVersions.SingleOrDefault(a => a.Value == id);
            if (annotationToRename != null)
            {
                ((SelectableOption)annotationToRename).Title = title;
            }
        }

        /// <summary>
        /// Moves the selection to None before removing the annotation so the selection never points
        /// at a removed item.
        /// </summary>
        private void AnnotationRemoved(int id)
        {
            if (AnnotationVersion.Value == id)
            {
                AnnotationVersion = AnnotationVersions.First();
            }

            var annotationToRemove = AnnotationVersions.SingleOrDefault(a => a.Value == id);
            if (annotationToRemove != null)
            {
                AnnotationVersions.Remove(annotationToRemove);
            }
        }

        private void HandleArrangementUpdatedMessage(ArrangementUpdatedMessage message)
        {
            // Reordered is handled like Selected, re-resolving the selection by ID.
            switch (message.Change)
            {
                case ArrangementUpdatedMessage.ChangeType.Added:
                    ArrangementAdded(message.ID, message.Title);
                    break;

                case ArrangementUpdatedMessage.ChangeType.Reordered:
                case ArrangementUpdatedMessage.ChangeType.Selected:
                    ArrangementSelected(message.ID);
                    break;

                case ArrangementUpdatedMessage.ChangeType.Renamed:
                    ArrangementRenamed(message.ID, message.Title);
                    break;

                case ArrangementUpdatedMessage.ChangeType.Removed:
                    ArrangementRemoved(message.ID);
                    break;
            }
        }

        /// <summary>
        /// Replaces the whole list and then selects the given arrangement, or the first one.
        /// </summary>
        private void HandleArrangementsUpdatedMessage(ArrangementsUpdatedMessage message)
        {
            Arrangements = message.ArrangementListItems.Select(a => new SelectableOption<int>(a.ID, a.Title)).AsObservableCollection<ISelectableOption<int>>();
            ArrangementSelected(message.SelectedArrangementID);
        }

        /// <summary>
        /// A new arrangement is appended and becomes the selected and committed one.
        /// </summary>
        private void ArrangementAdded(int id, string title)
        {
            var arrangement = new SelectableOption<int>(id, title);
            Arrangements.Add(arrangement);

            ArrangementSelected(id);
        }

        /// <summary>
        /// Selects the arrangement with the ID or the first one, and commits it so SaveSettings
        /// does not report it again.
        /// </summary>
        private void ArrangementSelected(int id)
        {
            if (Arrangements == null)
                return;

            if (Arrangements.Any())
            {
                Arrangement = Arrangements.FirstOrDefault(a => a.Value == id) ?? Arrangements.First();
                _lastSelectedArrangement = Arrangement;
            }
        }

        private void ArrangementRenamed(int id, string title)
        {
            var arrangementToRename = Arrangements.SingleOrDefault(a => a.Value == id);
            if (arrangementToRename != null)
                ((SelectableOption)arrangementToRename).Title = title;
        }

        /// <summary>
        /// Moves the selection to the first arrangement before removing the current one.
        /// </summary>
        private void ArrangementRemoved(int id)
        {
            if (Arrangement.Value == id)
                Arrangement = Arrangements.First();

            var arrangementToRemove = Arrangements.SingleOrDefault(a => a.Value == id);
            if (arrangementToRemove != null)
                Arrangements.Remove(arrangementToRemove);
        }

        /// <summary>
        /// Makes the new incoming key both original and current, clears the capo and waits for the
        /// save.
        /// </summary>
        private async Task ResetChartSettingsAfterKeyChange(int currentKeyID, string currentKey)
        {
            _chartSettings.CurrentKeyID = _chartSettings.OriginalKeyID = currentKeyID;
        	_chartSettings.CurrentKey= _chartSettings.OriginalKey = currentKey;
        	_chartSettings.CurrentCapoKey = string.Empty;

            await _chartSettingsService.SaveAsync(_chartSettings);
        }

        /// <summary>
        /// Re-reads the PDF list for the chart's library and keeps the remembered PDF selected when
        /// it still exists. A forced refresh while offline shows a dialog and stops; the finally
        /// block still clears the refreshing flag. An unsuccessful result changes nothing.
        /// </summary>
        public async Task RefreshChartSelections(bool forceUpdate)
        {
            if (_chart is null)
                return;

            try
            {
                if (forceUpdate && !Connectivity.IsConnected)
                {
                    await UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText, "OK");

                    return;
                }

                IsRefreshingChartSelections = true;

                var pdfResult = await _chartService.GetPdfListAsync(_chart.LibraryID, _chart.ChartType, forceUpdate);

                if (pdfResult.IsSuccess)
                {
                    var pdfs = pdfResult.Payload;

                    // No remembered PDF: rebuild the list with its default selection.
                    if (_lastSelectedChartSelectionOption is null || _lastSelectedChartSelectionOption.Value < 1)
                    {
                        SetPdfs(pdfs, null, _chart.IsPlaceholder);
                    }
                    else
                    {
                        var selectedPdf = pdfs.FirstOrDefault(p => p.ID == _lastSelectedChartSelectionOption.Value);

                        // The remembered PDF was removed, so the memory is cleared and listeners
                        // are told; the list itself is not rebuilt in that case.
                        if (selectedPdf is null)
                        {
                            _lastSelectedChartSelectionOption = null;
                            SelectedChartSelectionDeleted?.Invoke();
                        }
                        else
                        {
                            SetPdfs(pdfs, _lastSelectedChartSelectionOption.Value, _chart.IsPlaceholder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger().Error(ex, "Failed to refresh chart selections");
            }
            finally
            {
                IsRefreshingChartSelections = false;
            }
        }

        private void OnChartSelectionChanged()
        {
            // Switching to a PDF removes any capo, matching ShowCapoSelection hiding the capo
            // picker for PDFs.
            if (((ChartSelectionOption)ChartSelection)?.Type == ChartSelectionType.PDF)
                SelectNoCapo();
        }

        /// <summary>
        /// async void so it can be called from the Arrangement setter; in demo mode any non-default
        /// arrangement is reverted before the dialog is shown.
        /// </summary>
        private async void OnArrangementChanged()
        {
            if (Arrangement.Value != ArrangementsViewModel.DEFAULT_ARRANGEMENT_OPTION_ID && _isDemoMode)
            {
                Arrangement = _lastSelectedArrangement;

                await UserNotifier.ShowOptionsDialogAsync(AppResources.ArrangementsRestrictedTitleText, null, AppResources.GotItText, null);
            }
        }

        /// <summary>
        /// Rebuilds the annotation list from a bulk update for this chart language, keeps the
        /// current selection, and refreshes it when its title changed. Updates for another chart
        /// language or without annotations are ignored.
        /// </summary>
        private void HandleAnnotationsUpdatedMessage(AnnotationsUpdatedMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (message.ChartLanguageID != _chart.ChartLanguageID || message.UpdatedAnnotations is null)
                    return;

                AnnotationVersions = new ObservableCollection<ISelectableOption<int>>()
                {
                    new SelectableOption<int>(AnnotationsViewModel.NONE_ANNOTATION_OPTION_ID, AppResources.NoneText)
                };

                foreach (var a in message.UpdatedAnnotations.OrderByDescending(a => a.ID))
                {
                    AnnotationVersions.Add(new SelectableOption<int>(a.ID, a.Title));
                }

                // The option in the new list with the same value as the on-screen selection, used
                // to refresh its title.
                var annotationToUpdate = AnnotationVersions.FirstOrDefault(a => a.Value == AnnotationVersion.Value);
                var currentAnnotation = AnnotationVersions.FirstOrDefault(a => a.Value == _chartSettings?.CurrentAnnotationID);
                // Highlights the record's annotation directly, since a rebuilt list has no
                // selected item.
                if (currentAnnotation != null)
                    currentAnnotation.IsSelected = true;

                // Reselect the previous annotation
                if (annotationToUpdate is null)
                    AnnotationVersion = currentAnnotation;

                // Reselect previous annotation to refresh text
                else if (annotationToUpdate != null && AnnotationVersion.Value == annotationToUpdate.Value &&
                         annotationToUpdate?.Title != AnnotationVersion.Title)
                    AnnotationVersion = annotationToUpdate;

                // The record's annotation no longer exists: the user is told, the selection falls
                // back to None and listeners receive a Removed message.
                if (currentAnnotation == null)
                {
                    UserNotifier.ShowOptionsDialogAsync(AppResources.CurrentAnnotationDeletedMessageText, null, "OK", null);

                    //This will update any annotations listeners, such as the Music Player.
                    //If chart selections are updated after the annotations are updated as well, updating the MP would be done twice.
                    var deletedAnnotation = SelectCurrentAnnotation();
                    Messenger.Send(new AnnotationUpdatedMessage(deletedAnnotation.Value, deletedAnnotation.Title, AnnotationUpdatedMessage.ChangeType.Removed),
                                   AnnotationUpdatedMessage.AnnotationsViewModelToken);
                }
            });
        }

        /// <summary>
        /// Shown when arrangements are unavailable; the dialog task is not awaited.
        /// </summary>
        private void ArrangementsDisabledPressed() => 
        UserNotifier.ShowOptionsDialogAsync(AppResources.NamedArrangementCloudSubscriptionText, null, AppResources.OKText, null);

        public void CheckForChartUpdates()
        {
            Messenger.Send(new CheckForChartUpdatesMessage());
        }

        /// <summary>
        /// Selects the None annotation when the list contains it; otherwise leaves the selection
        /// alone.
        /// </summary>
        private void ResetAnnotationVersion()
        {
            var defaultAnnotation = AnnotationVersions?.FirstOrDefault(a => a.Value == AnnotationsViewModel.NONE_ANNOTATION_OPTION_ID);

            if (defaultAnnotation != null)
                AnnotationVersion = defaultAnnotation;
        }

        /// <summary>
        /// Stores the rehearsal mix part and mix direction in the record and saves it; the record
        /// must already be loaded.
        /// </summary>
        private async void HandleRehearsalMixSettingsChangedMessage(RehearsalMixSettingsChangedMessage message)
        {
            _chartSettings.RehearsalMixPartID = message.PartID;
            _chartSettings.RehearsalMixIsUpMix = message.IsUpMix;

            await _chartSettingsService.SaveAsync(_chartSettings);
        }

        #endregion

        #region IChartSettingsViewModel implentation

        /// <summary>
        /// Returns part 0 and no up mix before any record is loaded.
        /// </summary>
        public (int partID, bool isUpMix) GetRehearsalMixSettings() => _chartSettings == null ? (0, false) : (_chartSettings.RehearsalMixPartID, _chartSettings.RehearsalMixIsUpMix);

        #endregion

        /// <summary>
        /// Delegates directly to the service without touching the loaded record.
        /// </summary>
        public Task UpdateChartSettingsIDAsync(int chartSettingIDToUpdate, Chart chart, SetlistSong setlistSong)
        {
            return _chartSettingsService.UpdateChartSettingsIDAsync(chartSettingIDToUpdate, chart, setlistSong);
        }
    }
}
