/*
 * Lets the user pick a musical key for a chart or setlist song, with optional flat or sharp.
 * Initialize records the original key and tempo, builds the selectable key list from the
 * transposer service's capo table, and loads the reference keys once. Selecting a key, applying a
 * key string or toggling an accidental updates the selection flags and IsFlat/IsSharp, then calls
 * the overridable ChangeKey hook. ApplyKey relies on Initialize having filled ReferenceKeys and
 * Keys first; until then it returns without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.Core.ViewModel;
using GalaSoft.MvvmLight.Command;
using Key = ChartBuilder.Core.Domain.Key;

namespace ChartBuilder.XForms.ViewModels
{
    public abstract class ChartSettingsViewModelBase : FormsViewModel, IChartSettingsViewModelBase
    {
        private bool _showKeySelection = true;
        private string _beatsPerMinute;
        protected readonly ITransposerService TransposerService;
        protected readonly IReferenceDataService ReferenceDataService;

        /// <summary>
        /// Filled by InitializeKeys on each Initialize. Its keys provide both the naturals shown to
        /// the user and the accidental variants used to decide which accidentals each natural
        /// offers.
        /// </summary>
        protected Dictionary<Key, List<Core.Capo>> CapoTable;
        protected string OriginalKey;
        /// <summary>
        /// Loaded only once and kept across later Initialize calls. ApplyKey looks up natural key
        /// names here to find the ID to select.
        /// </summary>
        protected List<Key> ReferenceKeys;

        public ChartSettingsViewModelBase(ITransposerService transposerService, IReferenceDataService referenceDataService)
        {
            TransposerService = transposerService;
            ReferenceDataService = referenceDataService;

            // The command passes only the tapped key, so the capo argument to SelectKey stays
            // null.
            SelectKeyCommand = new RelayCommand<KeyViewModel>(key => SelectKey(key));
            ToggleIsFlatCommand = new RelayCommand(ToggleIsFlat);
            ToggleIsSharpCommand = new RelayCommand(ToggleIsSharp);
        }

        public virtual void Initialize(Chart chart)
        {
            Initialize(chart.OriginalKey, chart.Bpm, chart.Title, chart.SongID, chart.ChartType);
        }

        public virtual void Initialize(SetlistSong setlistSong)
        {
            Initialize(setlistSong.OriginalKey, setlistSong.Bpm, setlistSong.Title, setlistSong.ContentID, setlistSong.ContentType);
        }

        /// <summary>
        /// Resets ShowKeySelection to true on every call, then hides it when there is no original
        /// key or the content is a video; in both cases the key list is not rebuilt. A bpm of zero
        /// or less leaves the tempo text empty, so OriginalKeyText omits it.
        /// </summary>
        private void Initialize(string originalKey, decimal bpm, string title, int songID, ChartContentType chartType)
        {
            ShowKeySelection = true;
            _beatsPerMinute = bpm > 0 ? bpm.ToBpmString() : string.Empty;
            OriginalKey = originalKey;
            // OriginalKeyText is computed from OriginalKey and _beatsPerMinute, which are set
            // without notification, so bindings are told to re-read it here.
            RaisePropertyChanged("OriginalKeyText");

            if (string.IsNullOrEmpty(OriginalKey))
            {
                ShowKeySelection = false;
                App.Logger().Error($"Original Key not found for chart {title}. SongID[{songID}]");
                return;
            }

            if (chartType == ChartContentType.Video)
            {
                ShowKeySelection = false;
                return;
            }

            InitializeKeys();

            if (ReferenceKeys == null)
            {
                InitializeReferenceKeys();
            }
        }

        public ICommand SelectKeyCommand { get; }
        public ICommand ToggleIsFlatCommand { get; }
        public ICommand ToggleIsSharpCommand { get; }

        private List<KeyViewModel> _keys = new List<KeyViewModel>();
        public List<KeyViewModel> Keys
        {
            get => _keys;
            private set
            {
                if (Equals(_keys, value)) return;
                _keys = value;
                RaisePropertyChanged("Keys");
            }
        }

        public bool ShowKeySelection
        {
            get => _showKeySelection;
            protected set
            {
                if (_showKeySelection == value)
                    return;
                _showKeySelection = value;
                RaisePropertyChanged("ShowKeySelection");
            }
        }

        private bool _shouldShowOriginalKey;

        public bool ShouldShowOriginalKey
        {
            get => _shouldShowOriginalKey;
            protected set
            {
                if (_shouldShowOriginalKey == value) return;
                _shouldShowOriginalKey = value;
                RaisePropertyChanged("ShouldShowOriginalKey");
            }
        }

        public string OriginalKeyText => ResolveKeyTempoText();

        public string FullKeySignature => ResolveFullKeySignature();

        /// <summary>
        /// Sharp takes precedence if both were true, but the toggle methods keep the two flags
        /// exclusive.
        /// </summary>
        public string KeyAccidental => IsSharp ? "#" : IsFlat ? "b" : string.Empty;

        private bool _isFlat;
        public bool IsFlat
        {
            get => _isFlat;
            protected set
            {
                if (_isFlat == value) return;
                _isFlat = value;
                // KeyAccidental and FullKeySignature are derived from this flag, so their bindings
                // must refresh too.
                RaisePropertyChanged("KeyAccidental");
                RaisePropertyChanged("FullKeySignature");
                RaisePropertyChanged("IsFlat");
            }
        }

        private bool _isSharp;
        public bool IsSharp
        {
            get => _isSharp;
            protected set
            {
                if (_isSharp == value) return;
                _isSharp = value;
                RaisePropertyChanged("KeyAccidental");
                RaisePropertyChanged("FullKeySignature");
                RaisePropertyChanged("IsSharp");
            }
        }

        /// <summary>
        /// False when no key is selected, as well as when the selected key offers no flat.
        /// </summary>
        public bool IsFlatEnabled => SelectedKey?.HasFlat == true;

        public bool IsSharpEnabled => SelectedKey?.HasSharp == true;

        private KeyViewModel _selectedKey;
        public KeyViewModel SelectedKey
        {
            get => _selectedKey;
            set
            {
                if (Equals(_selectedKey, value)) return;
                _selectedKey = value;
                RaisePropertyChanged("FullKeySignature");
                RaisePropertyChanged("IsFlatEnabled");
                RaisePropertyChanged("IsSharpEnabled");
                RaisePropertyChanged("SelectedKey");
            }
        }

        protected void InitializeReferenceKeys()
        {
            KeyListResult referenceKeyResults = ReferenceDataService.GetKeys();
            ReferenceKeys = referenceKeyResults.Payload;
        }

        /// <summary>
        /// For a minor natural such as "Am", the key must start with "A" and end with "m", so "Abm"
        /// matches and "Ab" does not. For a major natural, a prefix match is enough: "A" matches
        /// "Ab", "A#" and also "Am".
        /// </summary>
        protected bool IsAssociatedKey(string key, string naturalKeyName)
        {
            bool isMinorKey = naturalKeyName.Contains("m");
            if (isMinorKey)
            {
                return key.StartsWith(naturalKeyName.Substring(0, 1), StringComparison.Ordinal) &&
                       key.EndsWith(naturalKeyName.Substring(1, 1), StringComparison.Ordinal);
            }
            return key.StartsWith(naturalKeyName, StringComparison.Ordinal);
        }


        /// <summary>
        /// Example: fullKey "Bbm" gives natural "Bm", IsFlat true and IsSharp false. It then
        /// selects the Keys entry whose ID matches the reference key named "Bm", passing capoKey on
        /// to ChangeKey. A missing reference or list entry is logged, and nothing changes.
        /// </summary>
        protected void ApplyKey(string fullKey, string capoKey)
        {
            if (fullKey == null ||
                ReferenceKeys == null ||
                Keys == null) return;

            bool isMinorKey = fullKey.Contains("m");
            // Only the first character is kept as the letter, so "F#" becomes "F" and "C#m"
            // becomes "Cm".
            string natural = isMinorKey ? fullKey.Substring(0, 1) + "m" : fullKey.Substring(0, 1);

            var initialKey = ReferenceKeys.FirstOrDefault(k => k.Name == natural);
            if (initialKey == null)
            {
                App.Logger().Warn("Unable find Initial Key: " + natural);
                return;
            }

            var associatedKeys = CapoTable.Keys.Where(k => IsAssociatedKey(k.Name, natural));
            // The match is by ID, not by name, so Keys and ReferenceKeys must share IDs.
            var selectedKey = Keys.FirstOrDefault(x => x.ID == initialKey.ID);
            if (selectedKey == null)
            {
                App.Logger().Warn("Unable find Selected Key: " + initialKey.Name);
                return;
            }

            // Set before SelectKey so that SelectKey can clear an accidental the chosen key does
            // not offer.
            IsFlat = fullKey.Contains("b");
            IsSharp = fullKey.Contains("#");

            SelectKey(selectedKey, capoKey);
        }

        /// <summary>
        /// Receives null from the flat/sharp toggles and from SelectKeyCommand. It receives a value
        /// only when ApplyKey is given one.
        /// </summary>
        protected virtual void ChangeKey(string capoKey)
        {
            // To be overriden in inherited classes
        }

        private void InitializeKeys()
        {
            App.Logger().Debug("Initialize Capo Keys for key[" + OriginalKey + "]");

            CapoTable = TransposerService.GetCapoTable();
            List<KeyViewModel> viewModels = new List<KeyViewModel>();
            // An empty capo table leaves Keys as an empty list.
            if (CapoTable.Keys.Count > 0)
            {
                List<Key> naturals = CapoTable.Keys.ToList().AsNaturals(OriginalKey);
                foreach (var natural in naturals)
                {
                    // assocated keys
                    var associatedKeys = CapoTable.Keys.Where(k => IsAssociatedKey(k.Name, natural.Name));

                    // The third argument is true when any associated key name contains "#", and
                    // the fourth when any contains "b". For example, a natural "C" with "C#" in
                    // the table gets the third flag set.
                    viewModels.Add(new KeyViewModel(natural.ID, natural.Name, associatedKeys.Any(k => k.Name.Contains("#")),
                        associatedKeys.Any(k => k.Name.Contains("b"))));
                }
            }
            Keys = viewModels;
        }

        private void SelectKey(KeyViewModel selectedKey, string capo = null)
        {
            // Exactly one entry, matched by ID, ends up marked as selected.
            foreach (KeyViewModel keyViewModel in Keys)
            {
                keyViewModel.IsSelected = keyViewModel.ID == selectedKey.ID;
            }

            // Broadcast to UI
            SelectedKey = selectedKey;
            // Raised again explicitly because the SelectedKey setter returns early when the same
            // key is reselected.
            RaisePropertyChanged("IsFlatEnabled");
            RaisePropertyChanged("IsSharpEnabled");

            // Drops an accidental the new key cannot take, for example a flat left over after
            // switching to a key without one.
            if (!selectedKey.HasFlat && IsFlat)
            {
                IsFlat = false;
            }

            if (!selectedKey.HasSharp && IsSharp)
            {
                IsSharp = false;
            }

            // Make adjustments if required to Selected Key.
            ChangeKey(capo);
        }

        private void ToggleIsSharp()
        {
            // Turning sharp on clears flat, so at most one accidental is active. Turning it off
            // leaves both off.
            IsSharp = !IsSharp;
            if (IsSharp && IsFlat)
            {
                IsFlat = false;
            }
            ChangeKey(null);
        }

        private void ToggleIsFlat()
        {
            IsFlat = !IsFlat;
            if (IsFlat && IsSharp)
            {
                IsSharp = false;
            }
            ChangeKey(null);
        }

        private string ResolveKeyTempoText()
        {
            // Example: with OriginalKey "G" and a tempo string present, the result is the
            // localized original label followed by " (G) - " and the tempo.
            string originalKeyText = $"{AppResources.OriginalText} ({OriginalKey})";
            if (!string.IsNullOrEmpty(_beatsPerMinute))
            {
                originalKeyText += $" - {_beatsPerMinute}";
            }
            return originalKeyText;
        }

        private string ResolveFullKeySignature()
        {
            if (SelectedKey == null)
            {
                return string.Empty;
            }

            // A minor value such as "Em" with a flat becomes "Ebm", with the accidental inserted
            // before the "m". A major "B" with a flat becomes "Bb".
            if (SelectedKey.Value.Contains("m"))
                return SelectedKey.Value.Substring(0, 1) + KeyAccidental + "m";

            return SelectedKey.Value + KeyAccidental;
        }
    }
}
