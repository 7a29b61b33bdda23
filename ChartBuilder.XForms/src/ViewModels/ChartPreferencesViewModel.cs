/*
 * Backs a chart preferences screen with bindable option lists and selections. InitializeAsync
 * loads the saved customizations, or device defaults if none exist, into these properties. Each
 * setter records whether its value now differs from FormsApp.ChartCustomizations, and SaveSettings
 * uses that record to decide whether to write every value back, persist it in the background and
 * broadcast a change message. InitializeAsync must run before any tracked setter or SaveSettings,
 * because it creates the change list. The rehearsal mix player toggle drives the song section
 * type: enabling it replaces a None section type with RhythmReal, and the user's own choice is
 * kept so it can be restored later. Sync service activity and current-chart messages only refresh
 * the enablement properties.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels {
    public class ChartPreferencesViewModel : FormsViewModel, IChartPreferencesViewModel {
        private IChartCustomizationsService _chartCustomizationService;
        private IPlaybackSyncService _syncService;
        private ChordDisplayOption _chordDisplay;
        private ChartTypeOption _chartType;
        private SongSectionTypeSetting _songSectionType;
        private ChartLayoutOption _chartLayout;

        /// <summary>
        /// Set only by the ChartLayout setter and written to ChartScale on save; it has no entry of
        /// its own in the change list.
        /// </summary>
        private float _chartScale;
        /// <summary>
        /// True for the whole of InitializeAsync, so setters run during loading register no changes
        /// and SaveSettings returns early.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Holds the names of settings whose current value differs from the saved customizations.
        /// It is created in InitializeAsync and replaced with a fresh list on every save that goes
        /// ahead.
        /// </summary>
        private List<string> _propertyChanges;
        private bool _canToggleSongMap;
        private bool _isMDNotesEnabled;
        private bool _isSectionOutlinesEnabled;
        private bool _isSongMapEnabled;
        private bool _isRehearsalMixEnabled;
        private bool _isPdfThemeMatchingEnabled;
        private ObservableCollection<ISelectableOption> _chordDisplays;
        private ObservableCollection<ISelectableOption> _chartTypes;
        private ChartFontSize _selectedChartFontSize;
        private ObservableCollection<ChartFontViewModel> _chartFonts = new ObservableCollection<ChartFontViewModel>();
        private ObservableCollection<ISelectableOption> _songSectionTypes;
        /// <summary>
        /// The section type the user picked while the rehearsal mix player was off, so it can be
        /// restored after the player's forced choice no longer applies.
        /// </summary>
        private SongSectionTypeSetting _originalSongSectionType;
        private bool _isActivePagePdf;
        private ObservableCollection<ISelectableOption> _chartLayouts;

        public ChartPreferencesViewModel(IChartCustomizationsService chartCustomizationService, IPlaybackSyncService syncService) {
            _chartCustomizationService = chartCustomizationService;
            _syncService = syncService;
            // Lets sync activity change which toggles are enabled and turn the rehearsal mix flag
            // off; see SyncService_IsActiveChanged.
            _syncService.IsActiveChanged += SyncService_IsActiveChanged;

            // MvvmLight's false keepTargetAlive flag means the command holds its execute delegate
            // through a weak reference.
            SuggestChartChangeCommand = new RelayCommand(SuggestChartChange, false);
            UpdateFontSizeCommand = new RelayCommand<ChartFontViewModel>(UpdateFontSize, false);

            // Only CanSuggestChartChange depends on the current chart, so this message just
            // re-raises that property.
            App.Messenger.Register<CurrentChartChangedMessage>(this, OnCurrentChartChanged);
        }

        #region ICommands

        public ICommand SuggestChartChangeCommand { get; }
        public ICommand CheckForChartUpdatesCommand { get; }
        public ICommand UpdateFontSizeCommand { get; }

        #endregion

        #region Bindable Properties
        public bool CanToggleSongMap {
            get => _canToggleSongMap;
            set {
                if (_canToggleSongMap == value)
                    return;
                _canToggleSongMap = value;
                RaisePropertyChanged(nameof(CanToggleSongMap));
            }
        }

        /// <summary>
        /// Both are read live from the sync service, so the view learns of changes only through the
        /// notifications raised in SyncService_IsActiveChanged.
        /// </summary>
        public bool CanToggleLayoutOption => !_syncService.IsActive;
        public bool CanToggleRmixPlayer => !_syncService.IsActive;

        public bool ShowLayoutOption => Xamarin.Forms.Device.Idiom != TargetIdiom.Phone;

        /// <summary>
        /// With no current chart, both tests pass: null is not Tab, and a null IsPlaceholder falls
        /// back to false. The property is then true.
        /// </summary>
        public bool CanSuggestChartChange => _currentChart?.ChartType != ChartContentType.Tab
            && (_currentChart?.IsPlaceholder ?? false) == false;

        public bool IsActivePagePdf {
            get => _isActivePagePdf;
            set {
                if (_isActivePagePdf == value)
                    return;
                _isActivePagePdf = value;
                RaisePropertyChanged(nameof(IsActivePagePdf));
            }
        }

        public bool IsMDNotesEnabled {
            get => _isMDNotesEnabled;
            set {
                if (_isMDNotesEnabled == value)
                    return;
                _isMDNotesEnabled = value;
                RaisePropertyChanged(nameof(IsMDNotesEnabled));
                // The saved value is read through ?., so if FormsApp.ChartCustomizations is null,
                // a bool compared with null counts as changed and the name is recorded.
                RegisterPropertyChange(nameof(IsMDNotesEnabled), _isMDNotesEnabled != FormsApp.ChartCustomizations?.IsMDNotesEnabled);
            }
        }
        public bool IsSectionOutlinesEnabled {
            get => _isSectionOutlinesEnabled;
            set {
                if (_isSectionOutlinesEnabled == value)
                    return;
                _isSectionOutlinesEnabled = value;
                RaisePropertyChanged(nameof(IsSectionOutlinesEnabled));
                RegisterPropertyChange(nameof(IsSectionOutlinesEnabled), _isSectionOutlinesEnabled != FormsApp.ChartCustomizations?.IsSectionOutlinesEnabled);
            }
        }
        public bool IsSongMapEnabled {
            get => _isSongMapEnabled;
            set {
                if (_isSongMapEnabled == value)
                    return;
                _isSongMapEnabled = value;
                RaisePropertyChanged(nameof(IsSongMapEnabled));
                RegisterPropertyChange(nameof(IsSongMapEnabled), _isSongMapEnabled != FormsApp.ChartCustomizations?.IsSongMapEnabled);
            }
        }
        public bool IsRehearsalMixPlayerEnabled {
            get => _isRehearsalMixEnabled;
            set {
                if (_isRehearsalMixEnabled == value)
                    return;
                _isRehearsalMixEnabled = value;
                RaisePropertyChanged(nameof(IsRehearsalMixPlayerEnabled));
                RegisterPropertyChange(nameof(IsRehearsalMixPlayerEnabled), _isRehearsalMixEnabled != FormsApp.ChartCustomizations?.IsRehearsalMixPlayerEnabled);
                // Re-evaluates the section type whenever this flag actually changes, including the
                // change made in InitializeAsync.
                ApplySongSectionTypeFromRMixSetting();
            }
        }
        public bool IsPdfThemeMatchingEnabled {
            get => _isPdfThemeMatchingEnabled;
            set {
                if (_isPdfThemeMatchingEnabled == value)
                    return;
                _isPdfThemeMatchingEnabled = value;
                RaisePropertyChanged(nameof(IsPdfThemeMatchingEnabled));
                RegisterPropertyChange(nameof(IsPdfThemeMatchingEnabled), _isPdfThemeMatchingEnabled != FormsApp.ChartCustomizations?.IsPdfThemeMatchingEnabled);
            }
        }
        public ObservableCollection<ISelectableOption> ChordDisplays {
            get => _chordDisplays;
            set {
                if (Equals(_chordDisplays, value))
                    return;
                _chordDisplays = value;
                RaisePropertyChanged(nameof(ChordDisplays));
            }
        }
        public ChordDisplayOption ChordDisplay {
            get => _chordDisplay;
            set {
                if (Equals(_chordDisplay, value))
                    return;
                // A null selection is ignored and the previous choice is kept.
                if (value == null) return;
                value.IsSelected = true;
                _chordDisplay = value;
                RaisePropertyChanged(nameof(ChordDisplay));
                // Only the option's Type is compared with the saved setting, so picking a
                // different option object of the same type leaves nothing recorded.
                RegisterPropertyChange(nameof(ChordDisplay), _chordDisplay.Type != FormsApp.ChartCustomizations?.ChordDisplay.Type);
            }
        }

        public ObservableCollection<ISelectableOption> ChartTypes {
            get => _chartTypes;
            set {
                if (Equals(_chartTypes, value))
                    return;
                _chartTypes = value;
                RaisePropertyChanged(nameof(ChartTypes));
            }
        }
        public ChartTypeOption ChartType {
            get => _chartType;
            set {
                if (Equals(_chartType, value))
                    return;
                if (value == null) return;
                value.IsSelected = true;
                _chartType = value;
                RaisePropertyChanged(nameof(ChartType));
                // The song map can be toggled only when the chosen chart type is not Tab.
                CanToggleSongMap = _chartType.Type != ChartBuilder.Core.Enum.ChartType.Tab;
                RegisterPropertyChange(nameof(ChartType), _chartType.Type != FormsApp.ChartCustomizations?.ChartType.Type);
            }
        }
        
        public ObservableCollection<ChartFontViewModel> ChartFonts {
            get => _chartFonts;
            set {
                if (Equals(_chartFonts, value))
                    return;
                _chartFonts = value;
                RaisePropertyChanged(nameof(ChartFonts));
            }
        }

        public ChartFontSize SelectedChartFontSize {
            get => _selectedChartFontSize;
            set {
                if (_selectedChartFontSize == value)
                    return;
                _selectedChartFontSize = value;
                RaisePropertyChanged(nameof(SelectedChartFontSize));
                // The key "ChartFontSize" rather than the property name is what appears in the
                // change list sent on save.
                RegisterPropertyChange("ChartFontSize", _selectedChartFontSize != FormsApp.ChartCustomizations?.ChartFontSize);
            }
        }

        public ObservableCollection<ISelectableOption> SongSectionTypes {
            get => _songSectionTypes;
            set {
                if (Equals(_songSectionTypes, value))
                    return;
                _songSectionTypes = value;
                RaisePropertyChanged(nameof(SongSectionTypes));
            }
        }
        public SongSectionTypeSetting SongSectionType {
            get => _songSectionType;
            set {
                if (Equals(_songSectionType, value))
                    return;
                if (value == null) return;
                _songSectionType = value;
                RaisePropertyChanged(nameof(SongSectionType));
                // Unlike the other selections, this one also clears IsSelected on every other
                // section type, so exactly the matching item stays marked.
                foreach (var item in SongSectionTypes) {
                    item.IsSelected = item == _songSectionType;
                }
                // While the player is on, the value came from ApplySongSectionTypeFromRMixSetting.
                // In that case neither the user's choice nor the change list is updated, so a
                // forced RhythmReal is never recorded as an edit.
                if (!IsRehearsalMixPlayerEnabled) {
                    _originalSongSectionType = _songSectionType;
                    RegisterPropertyChange(nameof(SongSectionType), _songSectionType.Type != FormsApp.ChartCustomizations?.SongSectionType.Type);
                }
            }
        }
        public ObservableCollection<ISelectableOption> ChartLayouts {
            get => _chartLayouts;
            set {
                if (Equals(_chartLayouts, value))
                    return;
                _chartLayouts = value;
                RaisePropertyChanged(nameof(ChartLayouts));
            }
        }
        public ChartLayoutOption ChartLayout {
            get => _chartLayout;
            set {
                if (Equals(_chartLayout, value))
                    return;
                if (value == null) return;
                value.IsSelected = true;
                _chartLayout = value;
                RaisePropertyChanged(nameof(ChartLayout));
                // Scrolling on a non-phone idiom gives a 1.2 scale. Any other layout, or any
                // layout on a phone, gives 1.
                _chartScale = _chartLayout.Type == ChartBuilder.Core.Enum.ChartLayout.Scrolling && Xamarin.Forms.Device.Idiom != TargetIdiom.Phone ? 1.2f : 1f;
                RegisterPropertyChange(nameof(ChartLayout), _chartLayout.Type != FormsApp.ChartCustomizations?.ChartLayout.Type);
            }
        }
        #endregion

        /// <summary>
        /// Order matters here. The option lists must exist before the selections are looked up in
        /// them, and the section type must be set before the player flag, whose setter re-applies
        /// the section rule.
        /// </summary>
        public override Task InitializeAsync(Dictionary<string, string> args) {
            _initializing = true;
            _propertyChanges = new List<string>();
            // Fresh option objects are built on every initialization, so no selection state
            // carries over from an earlier visit.
            ChordDisplays = ChartCustomizationCollections.ChordDisplays.Select(x => new ChordDisplayOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            ChartTypes = ChartCustomizationCollections.ChartTypes.Select(x => new ChartTypeOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            SongSectionTypes = ChartCustomizationCollections.SongSectionTypes.Select(x => new SongSectionTypeSetting(x)).ToList().AsObservableCollection<ISelectableOption>();
            ChartLayouts = ChartCustomizationCollections.Layouts.Select(x => new ChartLayoutOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            var chartCustomizations = FormsApp.ChartCustomizations == null ?
                ChartCustomizations.Default(Device) : FormsApp.ChartCustomizations;
            // First throws InvalidOperationException if the saved type has no matching option in
            // the collection.
            ChordDisplay = (ChordDisplayOption)ChordDisplays.First(x => ((ChordDisplayOption)x).Type == chartCustomizations.ChordDisplay.Type);
            ChartType = (ChartTypeOption)ChartTypes.First(x => ((ChartTypeOption)x).Type == chartCustomizations.ChartType.Type);
            SongSectionType = (SongSectionTypeSetting)SongSectionTypes.First(x => ((SongSectionTypeSetting)x).Type == chartCustomizations.SongSectionType.Type);
            // Set explicitly because the setter updates the original only when the player flag,
            // still unchanged at this point, is off.
            _originalSongSectionType = _songSectionType;
            ApplySongSectionTypeFromRMixSetting();
            ChartLayout = (ChartLayoutOption)ChartLayouts.First(x => ((ChartLayoutOption)x).Type == chartCustomizations.ChartLayout.Type);
            IsRehearsalMixPlayerEnabled = chartCustomizations.IsRehearsalMixPlayerEnabled;
            IsPdfThemeMatchingEnabled = chartCustomizations.IsPdfThemeMatchingEnabled;
            IsSongMapEnabled = chartCustomizations.IsSongMapEnabled;
            IsSectionOutlinesEnabled = chartCustomizations.IsSectionOutlinesEnabled;
            IsMDNotesEnabled = chartCustomizations.IsMDNotesEnabled;
            SelectedChartFontSize = chartCustomizations.ChartFontSize;
            // Rebuilds one font entry per ChartFontSize enum value and marks the entry equal to
            // the loaded size as selected.
            ChartFonts.Clear();
            foreach (ChartFontSize fontSize in Enum.GetValues(typeof(ChartFontSize))) {
                var fontViewModel = new ChartFontViewModel(fontSize);
                fontViewModel.IsSelected = SelectedChartFontSize == fontSize;
                ChartFonts.Add(fontViewModel);
            }

            _initializing = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fire-and-forget. It returns at once, and the work runs on a thread-pool task whose
        /// exceptions are logged, not rethrown.
        /// </summary>
        public void SaveSettings() {
            if (_initializing)
                return;
            if (_propertyChanges.Count == 0) return;
            // Swaps in a new list before the background work starts, so edits made during the save
            // are tracked for the next save.
            var changes = _propertyChanges;
            _propertyChanges = new List<string>();
            Task.Run(async () => {
                try {
                FormsApp.ChartCustomizations.ApplyingChanges = true;
                // Every setting is written back, not only those named in the change list; the list
                // only decides whether to save and is passed to listeners.
                FormsApp.ChartCustomizations.ChordDisplay = _chordDisplay.AsChartFilterSetting();
                FormsApp.ChartCustomizations.ChartType = _chartType.AsChartFilterSetting();
                FormsApp.ChartCustomizations.SongSectionType = _songSectionType.AsChartFilterSetting();
                FormsApp.ChartCustomizations.ChartLayout = _chartLayout.AsChartFilterSetting();
                FormsApp.ChartCustomizations.ChartScale = _chartScale;
                FormsApp.ChartCustomizations.IsMDNotesEnabled = IsMDNotesEnabled;
                FormsApp.ChartCustomizations.IsSectionOutlinesEnabled = IsSectionOutlinesEnabled;
                FormsApp.ChartCustomizations.IsSongMapEnabled = IsSongMapEnabled;
                FormsApp.ChartCustomizations.ChartFontSize = SelectedChartFontSize;
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = IsRehearsalMixPlayerEnabled;
                FormsApp.ChartCustomizations.IsPdfThemeMatchingEnabled = IsPdfThemeMatchingEnabled;

                foreach (var propertyName in changes) {
                    App.Logger().Trace($"Chart Customization Property: {propertyName} has changed!");
                }
                if (changes.Count > 0) { 
                    await _chartCustomizationService.SaveAsync(FormsApp.ChartCustomizations);
                    // Listeners receive the names of the changed settings, so they can react only
                    // to what changed.
                    App.Messenger.Send(new FormsChartCustomizationsChangedMessage(FormsApp.ChartCustomizations, changes, true));
                }
                } catch (Exception ex) {
                    App.Logger().Error(ex, "Saving chart customizations failed");
                }
            });
        }

        /// <summary>
        /// Runs as an async void command handler. When offline it shows a dialog and stops, without
        /// navigating.
        /// </summary>
        private async void SuggestChartChange() {
            if (!App.Connectivity.IsConnected) {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, 
                    AppResources.OfflineSupportMessageText, "OK");
                return;
            }
            var args = new HelpAndSupportPageNavigationArgs(HelpAndSupportIssue.SuggestChartChange);
            await FormsApp.Navigation.NavigateToAsync("helpAndSupport", args.ToNavigationArgs(), true);
        }
        /// <summary>
        /// Matches entries by enum value. It marks the tapped entry, clears the rest and sets
        /// SelectedChartFontSize, which records the change.
        /// </summary>
        private void UpdateFontSize(ChartFontViewModel selectedSize) {
            foreach (var fontSize in ChartFonts) {
                if (fontSize.ChartFontSize == selectedSize.ChartFontSize) {
                    fontSize.IsSelected = true;
                    SelectedChartFontSize = selectedSize.ChartFontSize;
                } else {
                    fontSize.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Read from the app-wide current chart on every access; nothing is cached here.
        /// </summary>
        private Chart _currentChart => FormsApp.CurrentChart;

        private void OnCurrentChartChanged(CurrentChartChangedMessage message) 
            => RaisePropertyChanged(nameof(CanSuggestChartChange));

        /// <summary>
        /// Example: with the player on and the section type None, it switches to RhythmReal and
        /// leaves the original untouched. If the player is later turned off, the section type no
        /// longer matches the original, so the original is restored.
        /// </summary>
        private void ApplySongSectionTypeFromRMixSetting() {
            if (IsRehearsalMixPlayerEnabled
                && SongSectionType.Type == ChartBuilder.Core.Enum.SongSectionType.None) {
                SongSectionType = (SongSectionTypeSetting)SongSectionTypes.First(x
                    => ((SongSectionTypeSetting)x).Type == ChartBuilder.Core.Enum.SongSectionType.RhythmReal);
            } else if (SongSectionType != _originalSongSectionType) {
                SongSectionType = _originalSongSectionType;
            }
        }

        /// <summary>
        /// When sync becomes active, the backing field is cleared directly. This skips the setter,
        /// so no change is recorded and the section type is not re-applied; only the bound views
        /// are refreshed.
        /// </summary>
        private void SyncService_IsActiveChanged(object sender, EventArgs e) {
            if (_syncService.IsActive) {
                _isRehearsalMixEnabled = false;
            }
            RaisePropertyChanged(nameof(CanToggleLayoutOption));
            RaisePropertyChanged(nameof(IsRehearsalMixPlayerEnabled));
            RaisePropertyChanged(nameof(CanToggleRmixPlayer));
        }

        /// <summary>
        /// Example: turning MD notes on adds its name. Turning them back off removes it, because
        /// the value again matches the saved one, so SaveSettings then finds nothing to save.
        /// </summary>
        private void RegisterPropertyChange(string propertyName, bool valueHasChanged) {
            if (_initializing) return;
            // A name already in the list is removed once its value matches the saved one, and a
            // duplicate is never added.
            if (_propertyChanges.Contains(propertyName)) {
                if (!valueHasChanged) {
                    _propertyChanges.Remove(propertyName);
                }
            } else if (valueHasChanged) {
                _propertyChanges.Add(propertyName);
            }
        }
    }
}
