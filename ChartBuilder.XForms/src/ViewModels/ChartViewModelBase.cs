/*
 * Abstract base view model for a chart screen. It turns a measured chart into display pages (PDF
 * pages, a placeholder page, one scrolling page, or two-column paged pages) and tracks the page
 * position, the popover menus, section highlight and loop state, and arrangement editing. Child
 * view models for settings, annotations and arrangements are created in the constructor, wired up
 * in RegisterEvents and unhooked in UnregisterEvents. Entering arrangement edit mode stores the
 * current layout, section type, rehearsal mix and PDF selection in fields, and leaving it restores
 * them. Subclasses supply the current chart, remeasuring, invalidation and setlist sections
 * through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceIdiom = ChartBuilder.Core.Enum.DeviceIdiom;
using static System.Double;

namespace ChartBuilder.XForms.ViewModels
{
    public abstract class ChartViewModelBase : FormsViewModel, IChartViewModel
    {
        /// <summary>
        /// Tells UpdateChartPagePosition whether a position change came from the current chart's
        /// page setter or from a device page-turn across all charts; the base implementation does
        /// not read it, so only overrides act on the difference.
        /// </summary>
        protected enum ChartPositionSetType
        {
            CurrentChart,
            AllCharts
        }

        /// <summary>
        /// Single-slot async lock that makes GetPagesForChartAsync calls run one at a time, so page
        /// building and the IsGettingPages flag are never interleaved between two callers.
        /// </summary>
        private readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);

        private bool _isPopoverMenuOpen;
        /// <summary>
        /// Set when entering edit mode turned the rehearsal mix player off, so that leaving edit
        /// mode turns it back on.
        /// </summary>
        private bool _shouldEnableRMixBack;
        /// <summary>
        /// Set when entering edit mode switched a paging layout to scrolling; it is cleared once
        /// the paging layout is restored on exit.
        /// </summary>
        private bool _isPreviousLayoutPaging;
        /// <summary>
        /// Set when entering edit mode switched condensed sections to full; it is cleared once
        /// condensed is restored on exit.
        /// </summary>
        private bool _isPreviousLayoutCondensed;
        /// <summary>
        /// Chart selection that was active before edit mode replaced a PDF selection with 0; null
        /// means there is nothing to restore on exit.
        /// </summary>
        private int? _previousChartSelectionID;
        /// <summary>
        /// Holds the position of the shown page; see the CurrentChartPagePosition setter for how an
        /// index is mapped to a page position.
        /// </summary>
        private int _currentChartPagePosition;
        /// <summary>
        /// Guards EnterArrangementEditModeAsync against running twice. Only ToggleShowSubmenu
        /// clears it, so entering edit mode again requires the overflow menu to be toggled first.
        /// </summary>
        private bool _isEnteringArrangementEditMode;
        /// <summary>
        /// Set by the first section pick in SelectArrangementSectionAsync and cleared whenever
        /// AddArrangementSection toggles the picker, so quick repeated picks add only one section
        /// each time the picker is opened.
        /// </summary>
        private bool _isAddingSection;

        private FormsMeasuredSection _editArrangementPreviousSection;
        private IChartService _chartService;
        private ICommand _selectArrangementSectionCommand;
        private ICommand _saveArrangementAsNewCommand;
        private ICommand _saveNamedArrangementCommand;
        private string _chartTitleKey;
        private int? _chartTitleCapoFret;
        private string _chartTitle;
        private bool _showLanguageSelector = true;
        private string _chartFooter;
        private bool _showRmixLoading = true;
        private string _currentKey;
        private int _highlightedSectionId;
        private bool _isLooping;
        private bool _showChartCustomizations;
        private bool _showChartSettings;
        private bool _showOverflowMenu;
        private bool _showAddArrangementSectionSelection;
        private bool _enableAnnotationMenu = true;
        private List<BaseChartPage> _chartPages;
        private ObservableCollection<ThemedSection> _defaultArrangementSections;
        private int _currentChartPageCount;
        private bool _doesChartExistInKey = true;
        private bool _isGettingPages;
        private bool _isArrangementLoading;
        private bool _isInArrangementEditMode;
        private bool _canRemoveSection;
        private bool _hasLocalChanges;
        private bool _hasSectionData;
        private bool _showRehearsalMixPlayer = true;
        private bool _showRehearsalMixUnavailable;
        private bool _isSetlistSongsMenuOpen;
        private bool _isRemovingSection;

        #region Event Handlers

        /// <summary>
        /// Raised on the main thread after every change of IsPopoverMenuOpen, whether the menu
        /// opened or closed.
        /// </summary>
        public event Action PopoverMenuStateChanged;

        #endregion Event Handlers

        #region Commands

        public ICommand OpenAnnotationsToolbarCommand { get; }
        public ICommand ToggleShowChartCustomizationsCommand { get; }
        public ICommand ToggleShowChartSettingsCommand { get; }
        public ICommand ToggleShowSubmenuCommand { get; }
        public ICommand EnterArrangementEditModeCommand { get; }
        public ICommand AddArrangementSectionCommand { get; }
        public ICommand RemoveArrangementSectionCommand { get; }
        public ICommand ExitArrangementEditModeCommand { get; }
        public ICommand RequestChartCommand { get; }
        public ICommand SectionTappedCommand { get; }
        public ICommand SectionDoubleTappedCommand { get; }

        public ICommand SelectArrangementSectionCommand
        {
            get => _selectArrangementSectionCommand;
            set
            {
                if (Equals(_selectArrangementSectionCommand, value)) return;
                _selectArrangementSectionCommand = value;
                RaisePropertyChanged();
            }
        }

        public ICommand SaveArrangementAsNewCommand
        {
            get => _saveArrangementAsNewCommand;
            set
            {
                if (Equals(_saveArrangementAsNewCommand, value)) return;
                _saveArrangementAsNewCommand = value;
                RaisePropertyChanged();
            }
        }

        public ICommand SaveNamedArrangementCommand
        {
            get => _saveNamedArrangementCommand;
            set
            {
                if (Equals(_saveNamedArrangementCommand, value)) return;
                _saveNamedArrangementCommand = value;
                RaisePropertyChanged();
            }
        }

        #endregion Commands

        /// <summary>
        /// Creates fresh child view models through GetInstanceWithoutCaching, so each chart view
        /// model has its own settings, annotations and arrangements instances. The settings update
        /// handler is attached here, not in RegisterEvents, so it stays attached across register
        /// and unregister cycles.
        /// </summary>
        public ChartViewModelBase(IChartService chartService)
        {
            ChartService = chartService;

            ChartSettingsViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IChartSettingsViewModel>();
            ChartSettingsViewModel.ChartSettingsUpdated += ChartSettingsViewModel_SettingsUpdated;

            AnnotationsViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IAnnotationsViewModel>();

            ArrangementsViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IArrangementsViewModel>();

            OpenAnnotationsToolbarCommand = new RelayCommand(OpenAnnotationsToolbar);
            ToggleShowChartCustomizationsCommand = new RelayCommand(ToggleShowChartCustomizations);
            ToggleShowChartSettingsCommand = new RelayCommand(ToggleShowChartSettings);
            ToggleShowSubmenuCommand = new RelayCommand(ToggleShowSubmenu);

            // Async work is wrapped in lambdas because RelayCommand takes a synchronous Action;
            // any exception raised after the first await is not returned to the caller.
            EnterArrangementEditModeCommand = new RelayCommand(async () => await EnterArrangementEditModeAsync());
            AddArrangementSectionCommand = new RelayCommand<FormsMeasuredSection>(AddArrangementSection);
            RemoveArrangementSectionCommand = new RelayCommand<FormsMeasuredSection>(async s => await RemoveArrangementSectionAsync(s));
            ExitArrangementEditModeCommand = new RelayCommand(async () => await ExitArrangementEditModeAsync());

            RequestChartCommand = new RelayCommand<int>(RequestChart);
            // A single tap and a double tap share SectionTapped and differ only in the flag passed
            // to it.
            SectionTappedCommand = new RelayCommand<FormsMeasuredSection>(x => SectionTapped(x, false));
            SectionDoubleTappedCommand = new RelayCommand<FormsMeasuredSection>(x => SectionTapped(x, true));
            SelectArrangementSectionCommand = new RelayCommand<ThemedSection>(async s => await SelectArrangementSectionAsync(s));
            SaveArrangementAsNewCommand = new RelayCommand(async () => await SaveArrangementAsNewAsync());
            SaveNamedArrangementCommand = new RelayCommand(async () => await SaveNamedArrangementAsync());
        }

        #region Abstract Properties

        /// <summary>
        /// Subclasses say whether the chart is shown inside a setlist.
        /// </summary>
        public abstract bool IsInSetlist { get; }
        public abstract FormsMeasuredChart CurrentMeasuredChart { get; }
        /// <summary>
        /// Index into ChartPages of the chart currently in view. UpdateScrollSections,
        /// RemoveSection and AddSection use it to find the scrolling page to change.
        /// </summary>
        public abstract int AllChartsPagePosition { get; set; }
        /// <summary>
        /// When true, CanEditArrangement is false and created scrolling pages are marked as
        /// previews.
        /// </summary>
        protected abstract bool IsChartPreview { get; }

        #endregion Abstract Properties

        #region Abstract Methods

        /// <summary>
        /// Hook called at the end of ChartSettingsViewModel_SettingsUpdated, after CurrentKey and
        /// the title key and capo fret have been updated.
        /// </summary>
        protected abstract void OnChartSettingsUpdated(ChartSettingsUpdatedEventArgs args);
        /// <summary>
        /// Called when leaving or entering edit mode changed only the chart selection; entering
        /// passes true and leaving passes false.
        /// </summary>
        protected abstract void RemeasureCharts(bool showLoadingView);
        protected abstract Task InvalidateCurrentChartAsync();
        /// <summary>
        /// Supplies the setlist sections passed to the arrangement save calls.
        /// </summary>
        protected abstract IList<SetlistSongSection> GetSetlistSongSections();

        #endregion Abstract Methods

        #region Virtual Properties

        public virtual bool ShowChartSettingsButton => true;

        #endregion Virtual Properties

        #region Notifying Properties

        public IChartSettingsViewModel ChartSettingsViewModel { get; }

        public IAnnotationsViewModel AnnotationsViewModel { get; }
        public IArrangementsViewModel ArrangementsViewModel { get; }

        public string ChartTitleKey
        {
            get => _chartTitleKey;
            set
            {
                if (string.Equals(_chartTitleKey, value, StringComparison.Ordinal)) return;
                _chartTitleKey = value;
                RaisePropertyChanged();
            }
        }

        public int? ChartTitleCapoFret
        {
            get => _chartTitleCapoFret;
            set
            {
                if (_chartTitleCapoFret.Equals(value)) return;
                _chartTitleCapoFret = value;
                RaisePropertyChanged();
            }
        }

        public string ChartTitle
        {
            get => _chartTitle;
            protected set
            {
                if (string.Equals(_chartTitle, value, StringComparison.Ordinal)) return;
                _chartTitle = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowLanguageSelector
        {
            get => _showLanguageSelector;
            protected set
            {
                if (_showLanguageSelector == value) return;
                _showLanguageSelector = value;
                RaisePropertyChanged();
            }
        }

        public string ChartFooter
        {
            get => _chartFooter;
            private set
            {
                if (string.Equals(_chartFooter, value, StringComparison.Ordinal)) return;
                _chartFooter = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowRmixLoading
        {
            get => _showRmixLoading;
            set
            {
                if (_showRmixLoading == value) return;
                _showRmixLoading = value;
                RaisePropertyChanged();
            }
        }

        protected string CurrentKey
        {
            get => _currentKey;
            set
            {
                if (string.Equals(_currentKey, value, StringComparison.Ordinal)) return;
                _currentKey = value;
                RaisePropertyChanged();
            }
        }

        protected int HighlightedSectionId
        {
            get => _highlightedSectionId;
            private set
            {
                if (_highlightedSectionId == value) return;
                _highlightedSectionId = value;
                RaisePropertyChanged();
            }
        }

        protected bool IsLooping
        {
            get => _isLooping;
            private set
            {
                if (_isLooping == value) return;
                _isLooping = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowChartCustomizations
        {
            get => _showChartCustomizations;
            set
            {
                if (_showChartCustomizations == value) return;
                _showChartCustomizations = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowChartSettings
        {
            get => _showChartSettings;
            set
            {
                if (_showChartSettings == value) return;
                _showChartSettings = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowOverflowMenu
        {
            get => _showOverflowMenu;
            set
            {
                if (_showOverflowMenu == value) return;
                _showOverflowMenu = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowAddArrangementSectionSelection
        {
            get => _showAddArrangementSectionSelection;
            set
            {
                if (_showAddArrangementSectionSelection == value) return;
                _showAddArrangementSectionSelection = value;
                RaisePropertyChanged();
            }
        }

        public bool EnableAnnotationMenu
        {
            get => _enableAnnotationMenu;
            set
            {
                if (_enableAnnotationMenu == value) return;
                _enableAnnotationMenu = value;
                RaisePropertyChanged();
            }
        }

        public List<BaseChartPage> ChartPages
        {
            get => _chartPages;
            protected set
            {
                if (Equals(_chartPages, value)) return;
                _chartPages = value;
                RaisePropertyChanged("ChartPages");
            }
        }

        public ObservableCollection<ThemedSection> DefaultArrangementSections
        {
            get => _defaultArrangementSections;
            set
            {
                if (Equals(_defaultArrangementSections, value)) return;
                _defaultArrangementSections = value;
                RaisePropertyChanged("DefaultArrangementSections");
            }
        }

        public int CurrentChartPageCount
        {
            get => _currentChartPageCount;
            private set
            {
                if (_currentChartPageCount == value) return;
                _currentChartPageCount = value;
                RaisePropertyChanged();
            }
        }

        public bool DoesChartExistInKey
        {
            get => _doesChartExistInKey;
            private set
            {
                if (_doesChartExistInKey == value) return;
                _doesChartExistInKey = value;
                RaisePropertyChanged();
            }
        }

        public bool IsGettingPages
        {
            get => _isGettingPages;
            private set
            {
                if (_isGettingPages == value) return;
                _isGettingPages = value;
                RaisePropertyChanged();
            }
        }

        public bool IsArrangementLoading
        {
            get => _isArrangementLoading;
            private set
            {
                if (_isArrangementLoading == value) return;
                _isArrangementLoading = value;
                RaisePropertyChanged();
            }
        }

        public bool IsInArrangementEditMode
        {
            get => _isInArrangementEditMode;
            set
            {
                if (_isInArrangementEditMode == value) return;
                _isInArrangementEditMode = value;
                RaisePropertyChanged();
            }
        }

        public bool CanRemoveSection
        {
            get => _canRemoveSection;
            set
            {
                if (_canRemoveSection == value) return;
                _canRemoveSection = value;
                RaisePropertyChanged();
            }
        }

        public bool HasLocalChanges
        {
            get => _hasLocalChanges;
            set
            {
                if (_hasLocalChanges == value) return;
                _hasLocalChanges = value;
                RaisePropertyChanged();
            }
        }

        public virtual bool IsDemoMode => false;

        public bool HasSectionData
        {
            get => _hasSectionData;
            set
            {
                if (_hasSectionData == value) return;
                _hasSectionData = value;
                // CanEditArrangement is computed from this flag, so its change is raised as well
                // so that bindings to it refresh.
                RaisePropertyChanged(nameof(CanEditArrangement));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Editing needs a non-preview chart that has section data and CanUpdateArrangements from
        /// the base class.
        /// </summary>
        public bool CanEditArrangement => !IsChartPreview && HasSectionData && CanUpdateArrangements;

        /// <summary>
        /// The value is treated as an index into ChartPages. Negative values and unchanged values
        /// are ignored. After the change is raised, UpdateChartPagePosition may set this property
        /// again, to the page's own PagePosition; the equality check at the top ends that re-entry
        /// once the values agree.
        /// </summary>
        public int CurrentChartPagePosition
        {
            get => _currentChartPagePosition;
            set
            {
                if (_currentChartPagePosition == value) return;
                if (value < 0) return;
                _currentChartPagePosition = value;
                RaisePropertyChanged();
                UpdateChartPagePosition(value, ChartPositionSetType.CurrentChart);
            }
        }

        /// <summary>
        /// Overrides can compute their own value; HandleRehearsalMixToggleUpdated re-raises this
        /// property so that such overrides are read again.
        /// </summary>
        public virtual bool ShowRehearsalMixPlayer
        {
            get => _showRehearsalMixPlayer;
            private set
            {
                if (_showRehearsalMixPlayer == value) return;
                _showRehearsalMixPlayer = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowRehearsalMixUnavailable
        {
            get => _showRehearsalMixUnavailable;
            protected set
            {
                if (_showRehearsalMixUnavailable == value) return;
                _showRehearsalMixUnavailable = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSetlistSongsMenuOpen
        {
            get => _isSetlistSongsMenuOpen;
            set
            {
                if (_isSetlistSongsMenuOpen == value) return;
                _isSetlistSongsMenuOpen = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Closing the popover closes every submenu and child popup, including the annotation and
        /// arrangement selections, so each toggle method only has to set this flag to close
        /// everything. Opening it leaves the submenu flags as the caller set them.
        /// </summary>
        public bool IsPopoverMenuOpen
        {
            get => _isPopoverMenuOpen;
            set
            {
                if (_isPopoverMenuOpen == value) return;
                _isPopoverMenuOpen = value;
                RaisePropertyChanged();
                if (!_isPopoverMenuOpen)
                {
                    ShowOverflowMenu = false;
                    ShowChartSettings = false;
                    ShowChartCustomizations = false;
                    IsSetlistSongsMenuOpen = false;
                    AnnotationsViewModel.IsAnnotationSelectionShowing = false;
                    AnnotationsViewModel.IsAnnotationToolSettingsShowing = false;
                    ArrangementsViewModel.IsArrangementSelectionShowing = false;
                    ShowAddArrangementSectionSelection = false;
                }

                // The event is raised asynchronously on the main thread, so handlers see the final
                // state of all the flags set above, even when the setter runs on a background
                // thread.
                Device.BeginInvokeOnMainThread(() => { PopoverMenuStateChanged?.Invoke(); });
            }
        }

        public bool IsRemovingSection
        {
            get => _isRemovingSection;
            set
            {
                if (_isRemovingSection == value) return;
                _isRemovingSection = value;
                RaisePropertyChanged();
            }
        }

        #endregion Notifying Properties

        #region Protected Properties

        protected IChartService ChartService
        {
            get => _chartService;
            private set
            {
                if (Equals(_chartService, value)) return;
                _chartService = value;
                RaisePropertyChanged();
            }
        }

        protected FormsMeasuredSection EditArrangementPreviousSection
        {
            get => _editArrangementPreviousSection;
            private set
            {
                if (Equals(_editArrangementPreviousSection, value)) return;
                _editArrangementPreviousSection = value;
                RaisePropertyChanged();
            }
        }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Attaches child view model events and messenger subscriptions; each one is detached in
        /// UnregisterEvents, which must run before this is called again so handlers are not
        /// attached twice.
        /// </summary>
        public override void RegisterEvents()
        {
            base.RegisterEvents();
            AnnotationsViewModel.PropertyChanged += AnnotationsViewModel_PropertyChanged;
            AnnotationsViewModel.PopupOpenRequested += PopupOpenRequested;
            AnnotationsViewModel.PopupCloseRequested += PopupCloseRequested;
            // The child's own RegisterEvents runs after this object's handlers are attached to it.
            AnnotationsViewModel.RegisterEvents();

            ArrangementsViewModel.PopupOpenRequested += PopupOpenRequested;
            ArrangementsViewModel.PopupCloseRequested += PopupCloseRequested;
            ArrangementsViewModel.ShowLoadingRequested += ShowArrangementLoading;
            ArrangementsViewModel.HideLoadingRequested += HideArrangementLoading;
            ArrangementsViewModel.RegisterEvents();

            MessengerInstance.Register<ApplicationThemeChangedMessage>(this, OnApplicationThemeChanged);
            MessengerInstance.Register<HighlightSectionMessage>(this, HandleHighlightSectionMessage);
            MessengerInstance.Register<LoopSectionMessage>(this, HandleLoopSectionMessage);
            MessengerInstance.Register<RehearsalMixPlayerToggleUpdatedMessage>(this, HandleRehearsalMixToggleUpdated);
        }

        /// <summary>
        /// Undoes RegisterEvents in near reverse order, children first and base last.
        /// </summary>
        public override void UnregisterEvents()
        {
            AnnotationsViewModel.UnregisterEvents();
            AnnotationsViewModel.PropertyChanged -= AnnotationsViewModel_PropertyChanged;
            AnnotationsViewModel.PopupOpenRequested -= PopupOpenRequested;
            AnnotationsViewModel.PopupCloseRequested -= PopupCloseRequested;

            ArrangementsViewModel.UnregisterEvents();
            ArrangementsViewModel.HideLoadingRequested -= HideArrangementLoading;
            ArrangementsViewModel.ShowLoadingRequested -= ShowArrangementLoading;
            ArrangementsViewModel.PopupOpenRequested -= PopupOpenRequested;
            ArrangementsViewModel.PopupCloseRequested -= PopupCloseRequested;

            MessengerInstance.Unregister<ApplicationThemeChangedMessage>(this, OnApplicationThemeChanged);
            MessengerInstance.Unregister<HighlightSectionMessage>(this, HandleHighlightSectionMessage);
            MessengerInstance.Unregister<LoopSectionMessage>(this, HandleLoopSectionMessage);
            MessengerInstance.Unregister<RehearsalMixPlayerToggleUpdatedMessage>(this, HandleRehearsalMixToggleUpdated);

            base.UnregisterEvents();
        }

        /// <summary>
        /// Resets the title, the menus and the page counters before loading a new chart, then
        /// initializes annotations with the same arguments. Setting CurrentChartPagePosition to 0
        /// also runs UpdateChartPagePosition, which sets the page count and position again from
        /// ChartPages[0] if pages already exist.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);
            ChartTitle = null;
            ChartTitleKey = null;
            ChartTitleCapoFret = null;
            ShowChartCustomizations = false;
            ShowChartSettings = false;
            CurrentChartPagePosition = 0;
            CurrentChartPageCount = 0;
            IsPopoverMenuOpen = false;

            await AnnotationsViewModel.InitializeAsync(args);

            // Keeps the display awake while a chart is shown; Dispose clears it again. Both are
            // done on the main thread because the display API is called there.
            MainThread.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = true; });
        }

        /// <summary>
        /// The footer is shown for paging layouts and hidden for the scrolling layout.
        /// </summary>
        public bool ShowFooter => FormsApp.ChartCustomizations.ChartLayout.Type != ChartLayout.Scrolling;

        /// <summary>
        /// Turns the screen keep-on off and disposes the settings and annotation child view models;
        /// the arrangements view model is not disposed here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MainThread.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = false; });

            AnnotationsViewModel.IsActive = false;
            AnnotationsViewModel.Dispose();

            ChartSettingsViewModel.Dispose();
        }

        #endregion Public Methods

        /// <summary>
        /// Moves one page forward only when a next page exists; with 3 pages and position 2 the new
        /// value 3 is rejected.
        /// </summary>
        public virtual void GoToNextPage()
        {
            var newPosition = CurrentChartPagePosition + 1;
            if (newPosition < ChartPages.Count)
                CurrentChartPagePosition = newPosition;
        }

        /// <summary>
        /// Moves one page back, stopping at position 0.
        /// </summary>
        public virtual void GoToPreviousPage()
        {
            var newPosition = CurrentChartPagePosition - 1;
            if (newPosition >= 0)
                CurrentChartPagePosition = newPosition;
        }

        #region Protected Methods

        protected void UpdateScrollSections()
        {
            if (ChartPages != null && ChartPages[AllChartsPagePosition] is ScrolledChartPage page)
                page.ScrollSections = CurrentMeasuredChart.MeasuredSections
                    .Where(s => s.GetType() != typeof(FormsCopyrightSection))
                    .AsObservableCollection();
        }

        /// <summary>
        /// Handles page-turn actions from a navigation device, only while this view model is active
        /// and the layout is paging. The target index is clamped to the range from 0 to the last
        /// page; for example, with 5 pages and current index 4, PageNext gives 5, which is clamped
        /// to 4, so nothing happens. A different index is applied on the main thread.
        /// </summary>
        protected void HandleChartPageChangeRequest(NavigationDeviceAction action, int currentPageIndex)
        {
            if (IsActive && FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
            {
                if (action == NavigationDeviceAction.PageNext || action == NavigationDeviceAction.PagePrevious)
                {
                    var down = action == NavigationDeviceAction.PageNext;
                    var maxPageIndex = ChartPages.Count - 1;
                    var newIndex = down ? currentPageIndex + 1 : currentPageIndex - 1;
                    newIndex = newIndex < 0 ? 0 : newIndex;
                    newIndex = newIndex > maxPageIndex ? maxPageIndex : newIndex;
                    if (newIndex != currentPageIndex)
                    {
                        Device.BeginInvokeOnMainThread(() => { UpdateChartPagePosition(newIndex, ChartPositionSetType.AllCharts); });
                    }
                }
            }
        }

        /// <summary>
        /// Reads the total page count and the page position from the page at the given index. An
        /// index outside the guard resets both to 0; an exception while reading the page is logged
        /// and leaves both unchanged.
        /// </summary>
        protected virtual void UpdateChartPagePosition(int chartPageIndex, ChartPositionSetType setType)
        {
            if (ChartPages == null || ChartPages.Count == 0 || chartPageIndex < 0 || chartPageIndex > ChartPages.Count)
            {
                CurrentChartPageCount = 0;
                CurrentChartPagePosition = 0;
            }
            else
            {
                try
                {
                    var chartPage = ChartPages[chartPageIndex];

                    CurrentChartPageCount = chartPage.TotalPageCount;
                    // Setting the position here goes back through the CurrentChartPagePosition
                    // setter, which calls this method again with the page's own PagePosition as
                    // the index.
                    CurrentChartPagePosition = chartPage.PagePosition;
                }
                catch (Exception e)
                {
                    App.Logger().Error(e, $"Error trying to set page index {chartPageIndex} to pages {ChartPages?.Count}");
                }
            }
        }

        /// <summary>
        /// Shows the arrangement loading indicator with BusyProgress at the midpoint value of 50;
        /// subclasses may override this.
        /// </summary>
        protected virtual void ShowArrangementLoading()
        {
            BusyProgress = 50;
            IsArrangementLoading = true;
        }

        protected void HideArrangementLoading() =>
            IsArrangementLoading = false;

        protected void SetChartFooter(Chart chart)
        {
            ChartFooter = chart?.ResolveCopyrightText(FormsApp.ChartCustomizations);

            if (ChartPages != null && ChartPages.Count > 0 && CurrentChartPagePosition < ChartPages.Count)
            {
                var currentPage = ChartPages.FirstOrDefault(p => p.ChartID == chart?.ID);
                if (currentPage is ScrolledChartPage scrolledPdfPage && string.IsNullOrEmpty(scrolledPdfPage.ChartFooter))
                {
                    scrolledPdfPage.ChartFooter = ChartFooter;
                }
            }
        }

        /// <summary>
        /// Reads tempo and loop play style from the chart settings and broadcasts everything the
        /// rehearsal mix player needs in one message; the optional IDs default to 0 and the section
        /// list to null.
        /// </summary>
        protected void UpdateRehearsalMix(Chart chart, double duration, int keyID, int setlistSongID = 0, int demoSetlistSongID = 0, bool isDefaultArrangement = true, IReadOnlyCollection<SetlistSongSection> setlistSongSections = null)
        {
            var (tempo, loopPlayStyle) = ChartSettingsViewModel.GetRehearsalMixSettings();

            App.Messenger.Send(new UpdateRehearsalMixMessage(chart, setlistSongID, demoSetlistSongID, duration, keyID,
                tempo, loopPlayStyle, isDefaultArrangement, setlistSongSections));
        }

        /// <summary>
        /// Taps are ignored while annotating, so drawing on a section does not also trigger
        /// playback. With the rehearsal mix player enabled, the section's own loop flag and the
        /// double-tap flag are pushed to it; otherwise an activation request is sent that uses this
        /// view model's IsLooping.
        /// </summary>
        protected virtual void SectionTapped(FormsMeasuredSection section, bool doubleTapped)
        {
            if (AnnotationsViewModel != null && !AnnotationsViewModel.IsAnnotating)
            {
                if (FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled)
                    App.Messenger.Send(new RehearsalMixSectionPushMessage(section.ID, section.SetlistSongSectionID, section.IsLooping, doubleTapped));
                else
                    App.Messenger.Send(new ActivateSongSectionRequestMessage(section.ID, section.SetlistSongSectionID, IsLooping, true, true));
            }
        }

        protected virtual void OnApplicationThemeChanged(ApplicationThemeChangedMessage message)
        {
        }

        /// <summary>
        /// Base version does nothing and completes at once; overrides can save a changed
        /// arrangement into a setlist.
        /// </summary>
        protected virtual Task SaveArrangementToSetlistLocallyAsync() => Task.CompletedTask;

        /// <summary>
        /// Opens the annotation toolbar and closes the popover, which also closes every open
        /// submenu.
        /// </summary>
        private void OpenAnnotationsToolbar()
        {
            AnnotationsViewModel.OpenToolbarCommand.Execute(null);
            IsPopoverMenuOpen = false;
        }

        /// <summary>
        /// Flips the customizations panel, closes the other menus, and keeps the popover open only
        /// while customizations are shown.
        /// </summary>
        private void ToggleShowChartCustomizations()
        {
            ShowChartCustomizations = !ShowChartCustomizations;
            ShowChartSettings = false;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            ShowOverflowMenu = false;
            IsPopoverMenuOpen = ShowChartCustomizations;
            ShowAddArrangementSectionSelection = false;
        }

        /// <summary>
        /// Chart settings and customizations are set to opposite states, and the popover follows
        /// the settings flag. When settings close, IsPopoverMenuOpen becomes false and its setter
        /// also clears the customizations flag that was just set.
        /// </summary>
        private void ToggleShowChartSettings()
        {
            ShowOverflowMenu = false;
            ShowChartSettings = !ShowChartSettings;
            ShowChartCustomizations = !ShowChartSettings;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = ShowChartSettings;
            ShowAddArrangementSectionSelection = false;
        }

        /// <summary>
        /// Flips the overflow menu, closes the other panels, and clears the re-entry guard of
        /// EnterArrangementEditModeAsync so edit mode can be entered again from this menu.
        /// </summary>
        private void ToggleShowSubmenu()
        {
            _isEnteringArrangementEditMode = false;
            ShowOverflowMenu = !ShowOverflowMenu;
            ShowChartSettings = false;
            ShowChartCustomizations = false;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = ShowOverflowMenu;
            ShowAddArrangementSectionSelection = false;
        }

        /// <summary>
        /// Enters edit mode by closing every menu and switching to a layout that can be edited. A
        /// customization change sends a message; a chart selection change alone remeasures with the
        /// loading view; if neither changed, a placeholder chart that has sections is invalidated.
        /// The scroll sections and the removal flag are then refreshed for the new layout.
        /// </summary>
        protected virtual async Task EnterArrangementEditModeAsync()
        {
            if (_isEnteringArrangementEditMode) return;
            _isEnteringArrangementEditMode = true;

            ShowChartSettings = false;
            ShowChartCustomizations = false;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = false;
            ShowAddArrangementSectionSelection = false;
            IsInArrangementEditMode = true;

            // Both methods run before the branch below because each one records what it changed in
            // the fields that the exit path reads.
            var chartSettingsChanged = UpdateChartSettingsWhileEditingArrangement();
            var chartCustomizationsChanged = UpdateChartCustomizationsWhileEditingArrangement();
            if (chartCustomizationsChanged)
            {
                SendFormsChartCustomizationsChangedMessage();
            }
            else if (chartSettingsChanged)
            {
                RemeasureCharts(true);
            }
            else
            {
                var currentChart = CurrentMeasuredChart;
                if (currentChart.IsPlaceholder && currentChart.Sections.Any())
                    await InvalidateCurrentChartAsync();
            }

            UpdateScrollSections();
            SetCanRemoveArrangementSection();
        }

        protected void SetCanRemoveArrangementSection()
        {
            // There must always be at least one section available, only allow removal when there are two or more sections
            // We don't count the copyright section for this calculation.
            var minSectionCount = CurrentMeasuredChart.MeasuredSections.Any(x => x is FormsCopyrightSection) ? 2 : 1;
            CanRemoveSection = IsInArrangementEditMode && CurrentMeasuredChart.MeasuredSections.Count > minSectionCount;
        }

        /// <summary>
        /// Switches condensed sections to full, paging to scrolling, and turns off the rehearsal
        /// mix player and any looping, recording each change in a field for
        /// UpdateChartCustomizationsAfterEditingArrangement. It returns true only for the section
        /// type or layout changes, because turning off the player does not need the charts to be
        /// rebuilt.
        /// </summary>
        private bool UpdateChartCustomizationsWhileEditingArrangement()
        {
            var chartCustomizationsChanged = false;

            if (FormsApp.ChartCustomizations.SongSectionType.Type == SongSectionType.Condensed)
            {
                FormsApp.ChartCustomizations.SongSectionType.Type = SongSectionType.Full;
                chartCustomizationsChanged = true;
                _isPreviousLayoutCondensed = true;
            }

            // Set layout to linear when editing. Original layout will be restored when editing mode exited.
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
            {
                ChangeLayout(ChartLayout.Scrolling);
                chartCustomizationsChanged = true;
                _isPreviousLayoutPaging = true;
            }

            if (FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled)
            {
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = false;
                _shouldEnableRMixBack = true;
                DisableLooping();
            }

            return chartCustomizationsChanged;
        }

        /// <summary>
        /// Reverses the edit-mode changes using the saved flags and clears each flag after use, so
        /// calling it twice restores nothing the second time. Turning the rehearsal mix player back
        /// on does not count toward the return value.
        /// </summary>
        private bool UpdateChartCustomizationsAfterEditingArrangement()
        {
            if (_shouldEnableRMixBack)
            {
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = true;
                _shouldEnableRMixBack = false;
            }

            var chartCustomizationsChanged = false;
            if (_isPreviousLayoutPaging)
            {
                ChangeLayout(ChartLayout.Paging);
                chartCustomizationsChanged = true;
                _isPreviousLayoutPaging = false;
            }

            if (_isPreviousLayoutCondensed)
            {
                FormsApp.ChartCustomizations.SongSectionType.Type = SongSectionType.Condensed;
                chartCustomizationsChanged = true;
                _isPreviousLayoutCondensed = false;
            }

            return chartCustomizationsChanged;
        }

        /// <summary>
        /// If a PDF chart is selected, remembers its selection ID and sets the selection to 0
        /// without saving, so the edit uses section data that can be edited. It returns whether the
        /// selection changed; otherwise it clears any stored ID.
        /// </summary>
        private bool UpdateChartSettingsWhileEditingArrangement()
        {
            if (ChartSettingsViewModel.PdfChartSelected)
            {
                _previousChartSelectionID = ChartSettingsViewModel.ChartSelectionID;
                ChartSettingsViewModel.UpdateChartSelectionSettingWithoutSaving(0);
                return true;
            }

            _previousChartSelectionID = null;
            return false;
        }

        /// <summary>
        /// Puts the stored chart selection back, again without saving, and clears it; it returns
        /// false when there was nothing stored.
        /// </summary>
        private bool UpdateChartSettingsAfterEditingArrangement()
        {
            if (_previousChartSelectionID != null)
            {
                ChartSettingsViewModel.UpdateChartSelectionSettingWithoutSaving(_previousChartSelectionID.Value);
                _previousChartSelectionID = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Toggles the section picker and records the section after which the picked section will
        /// be inserted; null means insert at the start. Clearing _isAddingSection re-enables one
        /// pick for this opening.
        /// </summary>
        private void AddArrangementSection(FormsMeasuredSection previousSection)
        {
            _isAddingSection = false;
            ShowAddArrangementSectionSelection = !ShowAddArrangementSectionSelection;
            ShowOverflowMenu = false;
            ShowChartSettings = false;
            ShowChartCustomizations = false;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = ShowAddArrangementSectionSelection;
            EditArrangementPreviousSection = previousSection;
        }

        /// <summary>
        /// Removes the section on the main thread, first from the scrolling page's collection and
        /// then, only if that removal succeeded, from the measured chart, so the two lists stay in
        /// step. The removal flag is re-evaluated afterwards in every case.
        /// </summary>
        protected virtual void RemoveSection(FormsMeasuredSection sectionToRemove)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ChartPages[AllChartsPagePosition] is ScrolledChartPage currentPage)
                {
                    var wasRemoved = currentPage.ScrollSections.Remove(sectionToRemove);
                    if (wasRemoved)
                        CurrentMeasuredChart.MeasuredSections.Remove(sectionToRemove);
                }
                SetCanRemoveArrangementSection();
            });
        }

        /// <summary>
        /// Marks local changes unless in demo mode. The insert index is taken from the measured
        /// chart: no previous section gives 0, and a previous section at index 2 gives 3; a
        /// previous section that cannot be found gives IndexOf of -1 plus 1, which is 0.
        /// </summary>
        protected virtual void AddSection(FormsMeasuredSection section)
        {
            if (!IsDemoMode)
                HasLocalChanges = true;

            var index = EditArrangementPreviousSection == null
                ? 0
                : CurrentMeasuredChart.MeasuredSections.IndexOf(EditArrangementPreviousSection) + 1;
            // Both collections are changed on the main thread because the scrolling page
            // collection is bound to the UI; the index was taken from the measured chart before
            // the lambda ran.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ChartPages[AllChartsPagePosition] is ScrolledChartPage currentPage)
                    currentPage.ScrollSections.Insert(index, section);
                CurrentMeasuredChart.MeasuredSections.Insert(index, section);
                SetCanRemoveArrangementSection();
            });
        }

        /// <summary>
        /// Runs on a thread pool thread. RemoveSection only queues its work to the main thread, so
        /// IsRemovingSection is true while the removal is queued, and the removal itself happens
        /// later.
        /// </summary>
        private Task RemoveArrangementSectionAsync(FormsMeasuredSection sectionToRemove)
        {
            return Task.Run(() =>
            {
                IsRemovingSection = true;
                RemoveSection(sectionToRemove);
                if (!IsDemoMode)
                    HasLocalChanges = true;
                IsRemovingSection = false;
            });
        }

        /// <summary>
        /// On a thread pool thread, copies the picked default section and transposes the copy from
        /// the chart's original key to CurrentKey using the current chord display, then measures it
        /// as a forms section and inserts it through AddSection. The picker is closed on the main
        /// thread afterwards.
        /// </summary>
        private Task SelectArrangementSectionAsync(ThemedSection section)
        {
            return Task.Run(() =>
            {
                if (!_isAddingSection)
                {
                    _isAddingSection = true;
                    var clone = section.Clone();
                    clone.Transpose(FormsApp.ChartCustomizations.ChordDisplay.Type, CurrentMeasuredChart.OriginalKey, CurrentKey, clone.Clone());
                    var formsSection = FormsMeasuredSection.FromSection(clone, FormsApp.ChartCustomizations, false, false);
                    AddSection(formsSection);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowAddArrangementSectionSelection = false;
                        IsPopoverMenuOpen = ShowAddArrangementSectionSelection;
                    });
                }
            });
        }

        /// <summary>
        /// Leaves edit mode by restoring the chart selection and customizations saved on entry. The
        /// same three-way refresh as on entry follows, except that remeasuring does not show the
        /// loading view. The removal flag becomes false because IsInArrangementEditMode is now
        /// false.
        /// </summary>
        protected virtual async Task ExitArrangementEditModeAsync()
        {
            ShowChartSettings = false;
            ShowChartCustomizations = false;
            AnnotationsViewModel.ResetPopups();
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = false;
            ShowAddArrangementSectionSelection = false;
            IsInArrangementEditMode = false;

            var chartSettingsChanged = UpdateChartSettingsAfterEditingArrangement();
            var chartCustomizationsChanged = UpdateChartCustomizationsAfterEditingArrangement();
            if (chartCustomizationsChanged)
            {
                SendFormsChartCustomizationsChangedMessage();
            }
            else if (chartSettingsChanged)
            {
                RemeasureCharts(false);
            }
            else
            {
                var currentChart = CurrentMeasuredChart;
                if (currentChart.IsPlaceholder && currentChart.Sections.Any())
                    await InvalidateCurrentChartAsync();
            }

            SetCanRemoveArrangementSection();
        }

        /// <summary>
        /// Both save commands collect the setlist sections from the subclass and hand them to the
        /// arrangements view model; this one saves a new arrangement and can be overridden.
        /// </summary>
        protected virtual Task SaveArrangementAsNewAsync()
        {
            var rehearsalMixAssets = GetSetlistSongSections();
            return ArrangementsViewModel.SaveAsNewAsync(rehearsalMixAssets);
        }

        private Task SaveNamedArrangementAsync()
        {
            var rehearsalMixAssets = GetSetlistSongSections();
            return ArrangementsViewModel.SaveToCloudAsync(rehearsalMixAssets);
        }

        /// <summary>
        /// Async void because it is run straight from a command. When offline it shows a dialog and
        /// stops; the dialog result is not used. Otherwise it requests the chart inside the busy
        /// wrapper and then shows a brief confirmation.
        /// </summary>
        private async void RequestChart(int songID)
        {
            if (!App.Connectivity.IsConnected)
            {
                await
                    App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText,
                        AppResources.OfflineChartBuilderMessageText, "OK", "Cancel");
                return;
            }

            await RunIsBusyTaskAsync(async () =>
            {
                await ChartService.RequestChartAsync(songID);
                await App.UserNotifier.ShowNotificationDialogAsync(AppResources.HelpRequestConfirmationMessage, imageResource: "res:checkmark.svg", showForMilliseconds: 1000);
            });
        }

        /// <summary>
        /// On a key change, updates CurrentKey and the title key only when the key differs, and
        /// updates the capo fret on its own check, so a capo-only change leaves the key untouched.
        /// The subclass hook runs for every update, key change or not.
        /// </summary>
        private void ChartSettingsViewModel_SettingsUpdated(object sender, ChartSettingsUpdatedEventArgs args)
        {
            if (args.HasKeyChange)
            {
                if (CurrentKey != args.KeyChange.Key)
                {
                    CurrentKey = args.KeyChange.Key;
                    ChartTitleKey = ChartSettingsViewModel.FullKeySignature;
                }

                if (ChartTitleCapoFret != args.KeyChange.CapoFret)
                {
                    ChartTitleCapoFret = args.KeyChange.CapoFret;
                }
            }

            OnChartSettingsUpdated(args);
        }

        /// <summary>
        /// On phones the rehearsal mix player is hidden while the annotation toolbar is open. Both
        /// toolbar and annotating changes copy the annotating state to the pages.
        /// </summary>
        private void AnnotationsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(AnnotationsViewModel.IsToolbarOpen):
                    {
                        if (Device.Idiom == DeviceIdiom.Phone)
                        {
                            ShowRehearsalMixPlayer = !AnnotationsViewModel.IsToolbarOpen;
                        }
                        UpdatePagesAnnotatingState();
                        break;
                    }
                case nameof(AnnotationsViewModel.IsAnnotating):
                    {
                        UpdatePagesAnnotatingState();
                        break;
                    }
            }
        }

        /// <summary>
        /// A child view model asked to show a popup, so this closes the local panels that would
        /// compete with it and opens the popover without going through its closing cascade.
        /// </summary>
        private void PopupOpenRequested()
        {
            ShowChartSettings = false;
            ShowChartCustomizations = false;
            IsSetlistSongsMenuOpen = false;
            IsPopoverMenuOpen = true;
        }

        private void PopupCloseRequested() => IsPopoverMenuOpen = false;

        /// <summary>
        /// Highlight messages carry no loop value, so passing null clears IsLooping through
        /// OnSectionStateUpdated.
        /// </summary>
        private void HandleHighlightSectionMessage(HighlightSectionMessage message)
        {
            OnSectionStateUpdated(message.SectionID, null);
        }

        private void HandleRehearsalMixToggleUpdated(RehearsalMixPlayerToggleUpdatedMessage message) =>
            RaisePropertyChanged(nameof(ShowRehearsalMixPlayer));

        private void HandleLoopSectionMessage(LoopSectionMessage message)
        {
            OnSectionStateUpdated(message.SectionID, message.ShouldLoop);
        }

        /// <summary>
        /// Stores the highlighted section and loop state, treating null as not looping, then pushes
        /// both to every section on scrolling pages and on both columns of paged pages. The loop
        /// value is passed on as the nullable value it arrived as.
        /// </summary>
        protected virtual void OnSectionStateUpdated(int highlightSectionID, bool? isLooping)
        {
            HighlightedSectionId = highlightSectionID;
            IsLooping = isLooping ?? false;

            if (ChartPages != null && ChartPages.Any())
            {
                foreach (var page in ChartPages)
                {
                    if (page is ScrolledChartPage scrollPage)
                    {
                        // Iterates over a copy of the collection so that a change to
                        // ScrollSections while the loop runs does not break the enumeration.
                        var sections = scrollPage.ScrollSections.ToList();
                        foreach (var section in sections)
                        {
                            section.UpdateHighlightedSection(highlightSectionID, isLooping);
                        }
                    }

                    if (page is PagedChartPage pagedPage)
                    {
                        var sections = pagedPage.LeftSections.Concat(pagedPage.RightSections);
                        foreach (var section in sections)
                        {
                            section.UpdateHighlightedSection(highlightSectionID, isLooping);
                        }
                    }
                }
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Adds PDF pages for the chart to the given list, or adds nothing when the chart has no
        /// PDFs or none is selected. A saved chart selection ID above 0 is preferred; a placeholder
        /// chart falls back to the first PDF in the requested key, or in the chart's original key
        /// when no key is given.
        /// </summary>
        private async Task ProcessPdfChartsAsync(FormsMeasuredChart chart, List<BaseChartPage> pages, string key, int setlistSongID, int chartSettingsID, IProgress<double> progress = null)
        {
            var pdfs = (await ChartService.GetPdfListAsync(chart.LibraryID, chart.ChartType)).Payload.ToArray();
            if (!pdfs.Any())
                return;

            var chartSettings = await ChartSettingsViewModel.GetSettingsAsync(chartSettingsID);

            if (string.IsNullOrWhiteSpace(key))
                key = chart.OriginalKey;

            Pdf selectedPdf = null;
            if (chartSettings?.ChartSelectionID > 0)
                selectedPdf = pdfs.FirstOrDefault(x => x.ID == chartSettings.ChartSelectionID);
            // Non-placeholder charts are only shown as PDF when a saved selection names one.
            if (selectedPdf == null && chart.IsPlaceholder)
                selectedPdf = pdfs.FirstOrDefault(x => x.Key == key);

            if (selectedPdf != null)
            {
                var retry = false;
                do
                {
                    // Repeats the download while the user picks Retry. When no files arrive and
                    // the view model is inactive, no dialog is shown and the result is null, so
                    // the loop ends.
                    var files = await ChartService.GetPdfChartFilesAsync(selectedPdf.ID, 33, progress);
                    if (files == null || !files.Any())
                    {
                        var result = IsActive
                            ? await App.UserNotifier.ShowOptionsDialogAsync(AppResources.PdfErrorText,
                                AppResources.PdfErrorTitle, AppResources.RetryText, AppResources.CancelText)
                            : null;
                        if (result == AppResources.RetryText)
                        {
                            retry = true;
                        }
                        else
                        {
                            retry = false;
                            // On giving up, the pages already shown for the same setlist song are
                            // reused, so the caller keeps its previous pages instead of getting an
                            // empty list.
                            if (ChartPages != null && ChartPages.Any())
                            {
                                var currentChartPages = ChartPages.Where(c => c.SetlistSongID == setlistSongID).ToList();
                                pages.AddRange(currentChartPages);
                            }
                        }


                        // The failure is logged on every empty attempt, including attempts the
                        // user retries.
                        App.Logger().Error("Error getting PDF files for PDF ID: {0}", selectedPdf.ID);
                    }
                    else
                    {
                        retry = false;
                        var viewModels = files.Select(f => new PdfViewModel(chart.SongID, f)).OrderBy(vm => vm.PageNumber);

                        var songSections = chart.MeasuredSections
                            .Where(s => !(s is FormsCopyrightSection)).ToList();

                        // Scrolling puts all PDF pages in one scrolling page; paging makes one
                        // page per PDF page, with the PDF page number as its position. For other
                        // layout types no page is added.
                        if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Scrolling)
                        {
                            pages.Add(new ScrolledPdfPage
                            {
                                PdfID = selectedPdf.ID,
                                PdfViewModels = viewModels.AsObservableCollection(),
                                IsAnnotating = AnnotationsViewModel.IsAnnotating,
                                SetlistSongID = setlistSongID,
                                SongSections = songSections
                            });
                        }
                        else if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
                        {
                            foreach (var vm in viewModels)
                            {
                                pages.Add(new PagedPdfPage
                                {
                                    PdfID = selectedPdf.ID,
                                    PagePosition = vm.PageNumber,
                                    PdfViewModel = vm,
                                    SetlistSongID = setlistSongID,
                                    SongSections = songSections
                                });
                            }
                        }
                    }
                }
                while (retry);
            }
        }

        /// <summary>
        /// Builds the display pages for a chart. PDF pages are tried first; without them, a
        /// placeholder chart gets a placeholder page unless it is being edited and has sections, a
        /// scrolling layout gets one scrolling page, and any other layout is split into two-column
        /// pages. Placeholder and scrolling pages are returned early with TotalPageCount left at 0.
        /// </summary>
        protected async Task<List<BaseChartPage>> GetPagesForChartAsync(FormsMeasuredChart chart, double maxHeight, string key = null, IProgress<double> progress = null)
        {
            // ConfigureAwait(false) means the rest of this method may run off the UI thread,
            // including the IsGettingPages change notifications.
            await _mutex.WaitAsync().ConfigureAwait(false);

            try
            {
                IsGettingPages = true;

                var chartSettingsID = chart.ID;
                string pdfKey = key;

                var setlistSongID = 0;
                decimal setlistSongBpm = 0;
                string setlistSongTimeSignature = null;

                // A setlist chart uses its setlist song ID both as the settings ID and on every
                // page, and gives its own BPM, time signature and selected key in place of the
                // chart's.
                if (chart is SetlistMeasuredChart setlistChart)
                {
                    chartSettingsID = setlistSongID = setlistChart.SetlistSongID;
                    setlistSongBpm = setlistChart.Bpm;
                    setlistSongTimeSignature = setlistChart.TimeSignature ?? setlistChart.PlaceholderTimeSignature;
                    if (string.IsNullOrWhiteSpace(pdfKey))
                        pdfKey = setlistChart.SelectedKey;
                }

                var pages = new List<BaseChartPage>();
                var sections = chart.MeasuredSections;

                await ProcessPdfChartsAsync(chart, pages, pdfKey, setlistSongID, chartSettingsID, progress);

                if (!pages.Any())
                {
                    // A placeholder chart being edited with sections falls through to the layouts
                    // below, so its sections can be shown and edited.
                    if (chart.IsPlaceholder && (!IsInArrangementEditMode || !chart.Sections.Any()))
                    {
                        var page = new PlaceholderChartPage
                        {
                            ContentID = chart.SongID,
                            ChartID = chart.ID,
                            SetlistSongID = setlistSongID,
                            PagePosition = 0,
                            TotalPageCount = 0,
                            Chart = chart,
                            ChartKey = key ?? ChartTitleKey,
                            ChartBpm = setlistSongBpm == Decimal.Zero ? chart.Bpm : setlistSongBpm,
                            ChartTimeSignature = setlistSongTimeSignature ?? chart.TimeSignature ?? chart.PlaceholderTimeSignature,
                            UnlockChartCommand = ShowInAppPurchaseCommand,
                            RequestChartCommand = RequestChartCommand
                        };
                        pages.Add(page);
                        return pages;
                    }

                    if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Scrolling)
                    {
                        var page = new ScrolledChartPage
                        {
                            ContentID = chart.SongID,
                            ChartID = chart.ID,
                            SetlistSongID = setlistSongID,
                            PagePosition = 0,
                            TotalPageCount = 0,
                            ScrollSections = sections.Where(s => s.GetType() != typeof(FormsCopyrightSection)).AsObservableCollection(),
                            IsChartPreview = IsChartPreview,
                            IsAnnotating = AnnotationsViewModel.IsAnnotating
                        };

                        var footer = chart?.ResolveCopyrightText(FormsApp.ChartCustomizations);
                        page.ChartFooter = footer;
                        pages.Add(page);
                        return pages;
                    }

                    ProcessPagedChart(chart.SongID, chart.ID, setlistSongID, maxHeight, sections, pages);
                }

                // Only paged and PDF pages reach this line, so each of them learns how many pages
                // the chart has.
                pages.ForEach(p => p.TotalPageCount = pages.Count); // Enable showing total page count
                return pages;
            }
            finally
            {
                IsGettingPages = false;
                _mutex.Release();
            }
        }

        /// <summary>
        /// Splits sections into pages that each hold a left and a right column of height maxHeight.
        /// Each section counts its height plus title spacing (32, or 62 for lead charts, plus 21
        /// per notes line) plus 10 padding. For example, with maxHeight 1000 and sections of 300
        /// and 500, the first uses 300+64 (title spacing is added twice at the top of a column) and
        /// the running height becomes 342, and the second brings it to 884. A third section of 400
        /// gives 1316, so it is split or moved to the next column.
        /// </summary>
        private void ProcessPagedChart(int contentID, int chartID, int setlistSongID, double maxHeight, IList<FormsMeasuredSection> sections, List<BaseChartPage> pages)
        {
            var measurements = FormsApp.ChartCustomizations.GetChartMeasurements();
            var leftSections = new List<FormsMeasuredSection>();
            var rightSections = new List<FormsMeasuredSection>();
            var pagePosition = 0;
            double heightScrolled = 0;

            var isLeft = true;
            var sectionBottomPadding = 10;

            for (var i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                var isNotesSection = section is FormsCopyrightSection;

                // Calculate Notes MD height ahead of time.
                var notesHeight = 0;
                if (!string.IsNullOrEmpty(section.MDNotes))
                {
                    // Counts the lines in the notes; for example, three lines give a notes height
                    // of 63.
                    var numberOfNewLineChars = section.MDNotes?.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Count() ?? 0;
                    notesHeight = numberOfNewLineChars * 21;
                }

                var titleSpacingHeight = (FormsApp.ChartCustomizations.ChartType.Type == ChartType.Lead ? 62 : 32) + notesHeight;
                var lineSpacing = measurements.LineSpacing;
                FormsPartialMeasuredSection partialSection = null;
                // Lead charts count only title spacing per section, so their section height and
                // initial buffer are 0.
                var initialBufferSpace = FormsApp.ChartCustomizations.ChartType.Type == ChartType.Lead ? 0 : titleSpacingHeight;
                var sectionHeight = FormsApp.ChartCustomizations.ChartType.Type == ChartType.Lead ? 0 : section.Height;
                // At the top of a column the title spacing is counted a second time.
                if (heightScrolled == 0)
                    initialBufferSpace += titleSpacingHeight;
                var newHeightScrolled = heightScrolled + sectionHeight + initialBufferSpace;

                if (newHeightScrolled > maxHeight)
                {
                    var isTitleFittingWithFirstLine = false;
                    var footerMargin = isNotesSection || section.MeasuredLines.Count <= 0
                        ? 0
                        : section.MeasuredLines[0].Height + lineSpacing + titleSpacingHeight;

                    if (!isNotesSection && FormsApp.ChartCustomizations.ChartType.Type != ChartType.Lead)
                    {
                        if (footerMargin > 0)
                        {
                            isTitleFittingWithFirstLine = heightScrolled + footerMargin < maxHeight;
                        }
                    }

                    // When the title and first line fit, the section is cut into partial sections
                    // sized by CalculatePartialSectionMeasurements. Each piece carries its height
                    // offset and starting line index. The pieces fill the left column, then the
                    // right column, and a new page starts between pieces. Only the last piece lets
                    // the next section continue in the same column.
                    if (isTitleFittingWithFirstLine)
                    {
                        var partialSectionHeight = 0f;
                        var lineCount = 0;
                        var partialSectionMeasurements = section.CalculatePartialSectionMeasurements(
                            heightScrolled, maxHeight, titleSpacingHeight, measurements);
                        var sectionMeasurements = partialSectionMeasurements.ToList();
                        for (var j = 0; j < sectionMeasurements.Count; j++)
                        {
                            var psm = sectionMeasurements[j];
                            partialSection = FormsPartialMeasuredSection.FromFormsMeasuredSection(section, psm.Height,
                                partialSectionHeight, lineCount, psm.LineCount);
                            // The offset grows by each piece's height less one line spacing, so
                            // the next piece starts where the previous one ended.
                            partialSectionHeight += (psm.Height - measurements.LineSpacing);
                            lineCount += psm.LineCount;
                            if (isLeft)
                            {
                                leftSections.Add(partialSection);
                                isLeft = j == sectionMeasurements.Count - 1;
                            }
                            else
                            {
                                rightSections.Add(partialSection);
                                if (j < sectionMeasurements.Count - 1)
                                {
                                    pages.Add(new PagedChartPage
                                    {
                                        ContentID = contentID,
                                        ChartID = chartID,
                                        SetlistSongID = setlistSongID,
                                        RightSections = rightSections,
                                        LeftSections = leftSections,
                                        PagePosition = pagePosition
                                    });
                                    pagePosition++;
                                    leftSections = new List<FormsMeasuredSection>();
                                    rightSections = new List<FormsMeasuredSection>();
                                    isLeft = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A section that cannot be split moves whole to the next column: from left
                        // to right on the same page, or, from the right column, the current page
                        // is closed and a new page starts.
                        if (isLeft)
                        {
                            isLeft = false;
                        }
                        else
                        {
                            pages.Add(new PagedChartPage
                            {
                                ContentID = contentID,
                                ChartID = chartID,
                                SetlistSongID = setlistSongID,
                                RightSections = rightSections,
                                LeftSections = leftSections,
                                PagePosition = pagePosition
                            });
                            pagePosition++;
                            leftSections = new List<FormsMeasuredSection>();
                            rightSections = new List<FormsMeasuredSection>();
                            isLeft = true;
                        }

                        var sectionsPlusBuffer = sectionHeight + titleSpacingHeight + sectionBottomPadding;
                        // A section too tall even for an empty column is retried with a height of
                        // 0, so the next pass takes the empty-column branch and can split it from
                        // the top.
                        if (sectionsPlusBuffer > maxHeight && heightScrolled > 0)
                        {
                            // Roll back the last iteration of the loop to get the current song name placed properly
                            // when multiple pages are required due to height of the notes.
                            --i;
                            heightScrolled = 0;
                            continue;
                        }

                        if (isLeft)
                            leftSections.Add(section);
                        else
                            rightSections.Add(section);
                    }

                    // The new column height starts from the whole section or from the last piece
                    // that was placed, plus title spacing and padding.
                    heightScrolled = !isTitleFittingWithFirstLine ? sectionHeight : partialSection.Height;
                    heightScrolled += (titleSpacingHeight + sectionBottomPadding);

                    // A piece that is not the top of its section has no title, so its title
                    // spacing is swapped for SectionTopPadding.
                    if (isTitleFittingWithFirstLine && !partialSection.IsTopOfSection)
                        heightScrolled -= (titleSpacingHeight - measurements.SectionTopPadding);
                }
                else
                {
                    // The section fits, so it stays in the current column and its full height,
                    // title spacing and padding are added.
                    if (isLeft)
                        leftSections.Add(section);
                    else
                        rightSections.Add(section);
                    var measuredHeight = sectionHeight + titleSpacingHeight + sectionBottomPadding;
                    heightScrolled += measuredHeight;
                }
            }

            // Process the last section
            pages.Add(new PagedChartPage
            {
                ContentID = contentID,
                ChartID = chartID,
                SetlistSongID = setlistSongID,
                LeftSections = leftSections,
                RightSections = rightSections,
                PagePosition = pagePosition
            });
        }

        /// <summary>
        /// Broadcasts the current customizations and names ChartType and ChartScale as the
        /// properties handled by this message.
        /// </summary>
        private void SendFormsChartCustomizationsChangedMessage()
        {
            var messageHandledProperties = new List<string>() { nameof(FormsApp.ChartCustomizations.ChartType), nameof(FormsApp.ChartCustomizations.ChartScale) };
            App.Messenger.Send(new FormsChartCustomizationsChangedMessage(FormsApp.ChartCustomizations, messageHandledProperties));
        }

        /// <summary>
        /// Annotations are loaded only for Dralalio charts and setlists; any other chart type gets
        /// null, so callers must handle a null result.
        /// </summary>
        protected async Task<IEnumerable<AnnotationListItem>> GetAnnotationsForChartAsync(Chart chart)
        {
            IEnumerable<AnnotationListItem> annotations = null;
            if (chart.ChartType == ChartContentType.DralalioChart || chart.ChartType == ChartContentType.Setlist)
            {
                annotations = await AnnotationsViewModel.GetAnnotationListAsync(chart);
            }

            return annotations;
        }

        /// <summary>
        /// Same rule as for annotations: arrangements are fetched by library ID only for Dralalio
        /// charts and setlists, and other types get null.
        /// </summary>
        protected async Task<IEnumerable<ArrangementListItem>> GetArrangementsForChartAsync(Chart chart, int arrangementID)
        {
            IEnumerable<ArrangementListItem> arrangements = null;
            if (chart.ChartType == ChartContentType.DralalioChart || chart.ChartType == ChartContentType.Setlist)
                arrangements = await ArrangementsViewModel.GetArrangementsForChartAsync(chart.LibraryID, arrangementID);
            return arrangements;
        }

        /// <summary>
        /// True when a PDF page is shown, when the chart is not a placeholder, when there are no
        /// PDFs, or when a PDF exists in the key. For example, a placeholder chart with PDFs only
        /// in G that is asked for A with a text page shown gives false.
        /// </summary>
        protected void UpdateDoesChartExistInKey(Chart chart, BaseChartPage currentPage, IEnumerable<Pdf> pdfs, string key) =>
            DoesChartExistInKey = currentPage is BasePdfPage
                                  || !(chart.IsPlaceholder && pdfs.Any())
                                  || pdfs.Any(p => p.Key == key);

        /// <summary>
        /// Applies the current theme again to every PDF view model, on both paged and scrolling PDF
        /// pages; other page types are skipped.
        /// </summary>
        protected void UpdatePdfTheme()
        {
            if (ChartPages == null)
                return;

            foreach (var chartPage in ChartPages)
            {
                if (chartPage is PagedPdfPage pagedPdfPage)
                {
                    pagedPdfPage.PdfViewModel.SetTheme();
                }
                else if (chartPage is ScrolledPdfPage scrolledPdfPage)
                {
                    foreach (var vm in scrolledPdfPage.PdfViewModels)
                    {
                        vm.SetTheme();
                    }
                }
            }
        }

        /// <summary>
        /// Copies each original section into a themed section for the add-section picker. A null
        /// chart or one without original sections leaves the previous collection in place.
        /// </summary>
        protected void PopulateDefaultArrangementSections(Chart chart)
        {
            if (chart != null && chart.OriginalSections.Count > 0)
            {
                var sections = new List<ThemedSection>();
                foreach (var section in chart.OriginalSections)
                {
                    var themedSection = section.CopyTo<ThemedSection>();
                    sections.Add(themedSection);
                }
                DefaultArrangementSections = sections.AsObservableCollection();
            }
        }

        /// <summary>
        /// Looks the layout up in the shared layout list, which must contain the requested type
        /// because First throws otherwise. The scale is 1.2 for scrolling on non-phone devices and
        /// 1 in every other case.
        /// </summary>
        protected void ChangeLayout(ChartLayout chartLayout)
        {
            var layout = ChartCustomizationCollections.Layouts.First(l => l.Type == chartLayout);
            FormsApp.ChartCustomizations.ChartLayout = layout;
            FormsApp.ChartCustomizations.ChartScale = chartLayout == ChartLayout.Scrolling && Device.Idiom != DeviceIdiom.Phone ? 1.2f : 1f;
        }

        /// <summary>
        /// Clears the view model's loop flag and every section's loop flag, but only when looping
        /// was on.
        /// </summary>
        private void DisableLooping()
        {
            if (IsLooping)
            {
                IsLooping = false;
                var currentChart = CurrentMeasuredChart;
                var sections = currentChart.MeasuredSections;
                foreach (var section in sections)
                    section.IsLooping = false;
            }
        }

        /// <summary>
        /// Copies the annotating state to scrolling text pages and to scrolling and paged PDF
        /// pages; placeholder and paged text pages have no such flag set here.
        /// </summary>
        private void UpdatePagesAnnotatingState()
        {
            if (ChartPages != null)
            {
                foreach (var page in ChartPages)
                {
                    if (page is ScrolledChartPage scrolledChartPage)
                        scrolledChartPage.IsAnnotating = AnnotationsViewModel.IsAnnotating;
                    else if (page is ScrolledPdfPage scrolledPdfPage)
                        scrolledPdfPage.IsAnnotating = AnnotationsViewModel.IsAnnotating;
                    else if (page is PagedPdfPage pagedPdfPage)
                        pagedPdfPage.IsAnnotating = AnnotationsViewModel.IsAnnotating;
                }
            }
        }

        #endregion Private Methods
    }
}
