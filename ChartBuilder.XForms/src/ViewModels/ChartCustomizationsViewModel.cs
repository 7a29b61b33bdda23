/*
 * Edits the app-wide chart customization settings held in FormsApp.ChartCustomizations. The
 * constructor copies each saved value into a bindable property and picks the matching option from
 * each option list. The setters then track which properties now differ from the saved values.
 * Every tracked setter calls RegisterPropertyChange, which keeps a list of the property names that
 * currently differ, so flipping a value and flipping it back leaves no pending change.
 * SaveSettings writes all current values back, persists them through the customization service on
 * a background task and broadcasts the list of changed names. Turning on the rehearsal-mix player
 * forces a section type other than None, and turning it off restores the earlier section choice.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
    public class ChartCustomizationsViewModel : FormsViewModel, IChartCustomizationsViewModel
    {
        #region private members
        private readonly IChartCustomizationsService _chartCustomizationService;
        private ChordDisplayOption _chordDisplay;
        private ChartTypeOption _chartType;
        private SongSectionTypeSetting _songSectionType;
        private ChartLayoutOption _chartLayout;
        /// <summary>
        /// True only while the constructor runs. RegisterPropertyChange and SaveSettings do nothing
        /// while it is set, so loading the saved values records no changes.
        /// </summary>
        private bool _initializing;
        private bool _canToggleSongMap;
        private bool _isMDNotesEnabled;
        private bool _isSectionOutlinesEnabled;
        private bool _isSongMapEnabled;
        private bool _isRehearsalMixEnabled;
        /// <summary>
        /// Names of properties whose current value differs from the saved one, each listed at most
        /// once. SaveSettings swaps in a fresh list when it starts a save.
        /// </summary>
        private List<string> _propertyChanges;
        private object _chordDisplayValue;
        private object _chartTypeValue;
        /// <summary>
        /// Section type to fall back to when the rehearsal-mix player is turned off. It follows the
        /// user's choices only while the player is off.
        /// </summary>
        private SongSectionTypeSetting _originalSongSectionType;
        private object _songSectionTypeValue;
        private object _chartLayoutValue;
        #endregion

        #region constructor
        public ChartCustomizationsViewModel(IChartCustomizationsService chartCustomizationService)
        {
            _initializing = true;

            // initialize private members
            _chartCustomizationService = chartCustomizationService;
            _propertyChanges = new List<string>();

            // initialize commands
            SuggestChartChangeCommand = new RelayCommand(SuggestChartChange);

            // initialize collections
            ChordDisplays = ChartCustomizationCollections.ChordDisplays.Select(x => new ChordDisplayOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            // First throws if no option matches the saved type, so each option list must contain
            // the saved value. The same holds for the three lookups below.
            ChordDisplay = (ChordDisplayOption)ChordDisplays.First(x => (x as ChordDisplayOption).Type == FormsApp.ChartCustomizations.ChordDisplay.Type);

            ChartTypes = ChartCustomizationCollections.ChartTypes.Select(x => new ChartTypeOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            ChartType = (ChartTypeOption)ChartTypes.First(x => (x as ChartTypeOption).Type == FormsApp.ChartCustomizations.ChartType.Type);

            SongSectionTypes = ChartCustomizationCollections.SongSectionTypes.Select(x => new SongSectionTypeSetting(x)).ToList().AsObservableCollection<ISelectableOption>();
            SongSectionType = (SongSectionTypeSetting)SongSectionTypes.First(x => (x as SongSectionTypeSetting).Type == FormsApp.ChartCustomizations.SongSectionType.Type);
            // Records the loaded choice as the one to restore when the rehearsal-mix player is
            // later turned off.
            _originalSongSectionType = _songSectionType;
            ApplySongSectionTypeFromRMixSetting();

            Layouts = ChartCustomizationCollections.Layouts.Select(x => new ChartLayoutOption(x)).ToList().AsObservableCollection<ISelectableOption>();
            ChartLayout = (ChartLayoutOption)Layouts.First(x => (x as ChartLayoutOption).Type == FormsApp.ChartCustomizations.ChartLayout.Type);

            // initialize other props
            IsRehearsalMixPlayerEnabled = FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled;
            IsSongMapEnabled = FormsApp.ChartCustomizations.IsSongMapEnabled;
            IsSectionOutlinesEnabled = FormsApp.ChartCustomizations.IsSectionOutlinesEnabled;
            IsMDNotesEnabled = FormsApp.ChartCustomizations.IsMDNotesEnabled;

            // initialize messenger
            Core.App.Messenger.Register<CurrentChartChangedMessage>(this, OnCurrentChartChanged);

            _initializing = false;
        }
        #endregion

        #region Properties
        public ICommand SuggestChartChangeCommand { get; }
        public bool CanToggleSongMap
        {
            get
            {
                return _canToggleSongMap;
            }
            set
            {
                if (_canToggleSongMap == value) return;
                _canToggleSongMap = value;
                RaisePropertyChanged(nameof(CanToggleSongMap));
            }
        }
        /// <summary>
        /// False only when the device idiom is Phone, which hides the layout choice.
        /// </summary>
        public bool ShowLayoutOption => Device.Idiom != Core.Enum.DeviceIdiom.Phone;
        /// <summary>
        /// With no current chart, the second test gives true (a null IsPlaceholder becomes false,
        /// then is negated), so the command is offered. A placeholder chart is offered only if its
        /// type is HalfStep.
        /// </summary>
        public bool CanSuggestChartChange => _currentChart?.ChartType == Core.Enum.ChartContentType.HalfStep
            || !(_currentChart?.IsPlaceholder ?? false);
        public bool IsMDNotesEnabled
        {
            get
            {
                return _isMDNotesEnabled;
            }
            set
            {
                if (_isMDNotesEnabled == value) return;
                _isMDNotesEnabled = value;
                RaisePropertyChanged(nameof(IsMDNotesEnabled));
                // The comparison is always against the saved value, not the previous one, so a
                // value that returns to its saved state drops out of the pending list.
                RegisterPropertyChange(nameof(IsMDNotesEnabled), _isMDNotesEnabled != FormsApp.ChartCustomizations.IsMDNotesEnabled);
            }
        }
        public bool IsSectionOutlinesEnabled
        {
            get
            {
                return _isSectionOutlinesEnabled;
            }
            set
            {
                if (_isSectionOutlinesEnabled == value) return;
                _isSectionOutlinesEnabled = value;
                RaisePropertyChanged(nameof(IsSectionOutlinesEnabled));
                RegisterPropertyChange(nameof(IsSectionOutlinesEnabled), _isSectionOutlinesEnabled != FormsApp.ChartCustomizations.IsSectionOutlinesEnabled);
            }
        }
        public bool IsSongMapEnabled
        {
            get
            {
                return _isSongMapEnabled;
            }
            set
            {
                if (_isSongMapEnabled == value) return;
                _isSongMapEnabled = value;
                RaisePropertyChanged(nameof(IsSongMapEnabled));
                RegisterPropertyChange(nameof(IsSongMapEnabled), _isSongMapEnabled != FormsApp.ChartCustomizations.IsSongMapEnabled);
            }
        }
        public bool IsRehearsalMixPlayerEnabled
        {
            get
            {
                return _isRehearsalMixEnabled;
            }
            set
            {
                if (_isRehearsalMixEnabled == value) return;
                _isRehearsalMixEnabled = value;
                RaisePropertyChanged(nameof(IsRehearsalMixPlayerEnabled));
                RegisterPropertyChange(nameof(IsRehearsalMixPlayerEnabled), _isRehearsalMixEnabled != FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled);
                // Runs after the change is registered, so the section type can then be forced to
                // RhythmReal or restored to the original choice.
                ApplySongSectionTypeFromRMixSetting();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ISelectableOption> ChordDisplays { get; }
        public ChordDisplayOption ChordDisplay
        {
            get
            {
                return _chordDisplay;
            }
            set
            {
                if (Equals(_chordDisplay, value)) return;
                _chordDisplay = value;
                RaisePropertyChanged(nameof(ChordDisplay));
                // Marks only the option that is this same instance as selected, because == between
                // the interface and the option compares references.
                foreach (var o in ChordDisplays) o.IsSelected = (o == _chordDisplay);
                RegisterPropertyChange(nameof(ChordDisplay), _chordDisplay.AsChartFilterSetting().Type != FormsApp.ChartCustomizations.ChordDisplay.Type);
            }
        }
        /// <summary>
        /// Untyped slot for binding. The setter ignores equal values and raises PropertyChanged
        /// otherwise; the same applies to the other three Value properties.
        /// </summary>
        public object ChordDisplayValue
        {
            get
            {
                return _chordDisplayValue;
            }
            set
            {
                if (Equals(_chordDisplayValue, value)) return;
                _chordDisplayValue = value;
                RaisePropertyChanged(nameof(ChordDisplayValue));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ISelectableOption> ChartTypes { get; }
        public ChartTypeOption ChartType
        {
            get
            {
                return _chartType;
            }
            set
            {
                if (Equals(_chartType, value)) return;
                _chartType = value;
                RaisePropertyChanged(nameof(ChartType));
                foreach (var o in ChartTypes) o.IsSelected = (o == _chartType);
                // The song map cannot be toggled for staff notation charts.
                CanToggleSongMap = _chartType.Type != Core.Enum.ChartType.StaffNotation;
                RegisterPropertyChange(nameof(ChartType), _chartType.AsChartFilterSetting().Type != FormsApp.ChartCustomizations.ChartType.Type);
            }
        }
        public object ChartTypeValue
        {
            get
            {
                return _chartTypeValue;
            }
            set
            {
                if (Equals(_chartTypeValue, value)) return;
                _chartTypeValue = value;
                RaisePropertyChanged(nameof(ChartTypeValue));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ISelectableOption> SongSectionTypes { get; }
        public SongSectionTypeSetting SongSectionType
        {
            get
            {
                return _songSectionType;
            }
            set
            {
                if (Equals(_songSectionType, value)) return;
                _songSectionType = value;
                RaisePropertyChanged(nameof(SongSectionType));
                foreach (var o in SongSectionTypes) o.IsSelected = (o == _songSectionType);

                // While the rehearsal-mix player is on, a choice is neither remembered as the
                // original nor registered as a change, so turning the player off brings back the
                // earlier choice.
                if (!IsRehearsalMixPlayerEnabled)
                {
                    _originalSongSectionType = _songSectionType;
                    RegisterPropertyChange(nameof(SongSectionType), _songSectionType.AsChartFilterSetting().Type != FormsApp.ChartCustomizations.SongSectionType.Type);
                }
            }
        }
        public object SongSectionTypeValue
        {
            get
            {
                return _songSectionTypeValue;
            }
            set
            {
                if (Equals(_songSectionTypeValue, value)) return;
                _songSectionTypeValue = value;
                RaisePropertyChanged(nameof(SongSectionTypeValue));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ISelectableOption> Layouts { get; }
        public ChartLayoutOption ChartLayout
        {
            get
            {
                return _chartLayout;
            }
            set
            {
                if (Equals(_chartLayout, value)) return;
                _chartLayout = value;
                RaisePropertyChanged(nameof(ChartLayout));
                foreach (var o in Layouts) o.IsSelected = (o == _chartLayout);
                RegisterPropertyChange(nameof(ChartLayout), _chartLayout.AsChartFilterSetting().Type != FormsApp.ChartCustomizations.ChartLayout.Type);
            }
        }
        public object ChartLayoutValue
        {
            get
            {
                return _chartLayoutValue;
            }
            set
            {
                if (Equals(_chartLayoutValue, value)) return;
                _chartLayoutValue = value;
                RaisePropertyChanged(nameof(ChartLayoutValue));
            }
        }
        #endregion

        #region Public methods
        public void SaveSettings()
        {
            // Nothing is saved while the constructor runs or when every value still matches the
            // saved one.
            if (_initializing || _propertyChanges.Count == 0) return;

            // A new list replaces the old one on the calling thread because the sent message still
            // holds a reference to it and later changes must not touch it.
            var changes = _propertyChanges;
            _propertyChanges = new List<string>();

            // Runs on the thread pool and is not awaited, so SaveSettings returns before the save
            // finishes. The task reads the view model's fields when it runs, not when SaveSettings
            // was called.
            Task.Run(async () =>
           {
               // All eight values are written back, not only the ones listed as changed.
               FormsApp.ChartCustomizations.ApplyingChanges = true;
               FormsApp.ChartCustomizations.ChordDisplay = _chordDisplay.AsChartFilterSetting();
               FormsApp.ChartCustomizations.ChartType = _chartType.AsChartFilterSetting();
               FormsApp.ChartCustomizations.SongSectionType = _songSectionType.AsChartFilterSetting();
               FormsApp.ChartCustomizations.ChartLayout = _chartLayout.AsChartFilterSetting();
               FormsApp.ChartCustomizations.IsMDNotesEnabled = IsMDNotesEnabled;
               FormsApp.ChartCustomizations.IsSectionOutlinesEnabled = IsSectionOutlinesEnabled;
               FormsApp.ChartCustomizations.IsSongMapEnabled = IsSongMapEnabled;
               FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = IsRehearsalMixPlayerEnabled;

               foreach (var property in changes) Core.App.Logger().Trace($"Chart Customization Property: {property} has changed!");

               // Works on the list taken when the save started.
               if (changes.Count > 0)
               {
                   await _chartCustomizationService.SaveAsync(FormsApp.ChartCustomizations);
                   // Listeners receive the saved customizations together with the names of the
                   // properties that changed in this save.
                   Core.App.Messenger.Send(new FormsChartCustomizationsChangedMessage(FormsApp.ChartCustomizations, changes));
               }
           });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// This is the command's action. When offline, it only shows the internet-required dialog
        /// and does not navigate.
        /// </summary>
        private async void SuggestChartChange()
        {
            if (!Core.App.Connectivity.IsConnected)
            {
                await Core.App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineSupportMessageText, "OK");
                return;
            }

            var args = new HelpAndSupportPageNavigationArgs(Core.Enum.HelpAndSupportIssue.SuggestChartChange);
            // Opens the help-and-support route with the issue type passed as string navigation
            // arguments.
            await FormsApp.Navigation.NavigateToAsync("helpAndSupport", args.ToNavigationArgs());
        }
        /// <summary>
        /// Read on each access, so it always reflects FormsApp.CurrentChart.
        /// </summary>
        private Chart _currentChart => FormsApp.CurrentChart;
        private void OnCurrentChartChanged(CurrentChartChangedMessage message)
        {
            // CanSuggestChartChange is computed and raises no notification itself, so this call is
            // what makes bindings re-read it.
            RaisePropertyChanged(nameof(CanSuggestChartChange));
        }
        /// <summary>
        /// Example: with a saved type of None, switching the player on gives RhythmReal. Switching
        /// the player off again finds RhythmReal differs from the original None and sets it back,
        /// and that setter call registers the result against the saved value.
        /// </summary>
        private void ApplySongSectionTypeFromRMixSetting()
        {
            if (IsRehearsalMixPlayerEnabled == true && SongSectionType.Type == Core.Enum.SongSectionType.None)
                SongSectionType = (SongSectionTypeSetting)SongSectionTypes.First(x => (x as SongSectionTypeSetting).Type == Core.Enum.SongSectionType.RhythmReal);
            else if (!ReferenceEquals(SongSectionType, _originalSongSectionType)) SongSectionType = _originalSongSectionType;
        }
        /// <summary>
        /// Example: IsMDNotesEnabled is saved as false. Setting it true adds its name, and setting
        /// it back to false removes the name. A list left empty makes SaveSettings do nothing.
        /// </summary>
        private void RegisterPropertyChange(string propertyName, bool valueHasChanged)
        {
            if (!_initializing)
            {
                // A property already listed is removed once it matches the saved value again; an
                // unlisted one is added only when it differs from the saved value.
                if (_propertyChanges.Contains(propertyName))
                {
                    if (!valueHasChanged) _propertyChanges.Remove(propertyName);
                }
                else if (valueHasChanged) _propertyChanges.Add(propertyName);
            }
        }
        #endregion
    }
}
