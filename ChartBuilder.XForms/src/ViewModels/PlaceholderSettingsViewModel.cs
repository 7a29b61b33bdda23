/*
 * Lets the user fill in the key, tempo and time signature a placeholder song lacks, and hands the
 * choices back through a task. Initialize fills missing song values with defaults and decides
 * which of the three selectors to show. The Bpm and TimeSignature properties keep the IsSelected
 * flags of their option lists in step with the current choice. Done or Close completes the task
 * returned by GetResultAsync, which a caller awaits to learn what was picked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public class PlaceholderSettingsViewModel : ChartSettingsViewModelBase, IPlaceholderSettingsViewModel
    {
        /// <summary>
        /// Completed once by Done or Close; because TrySetResult is used, any later tap is a no-op
        /// and the first outcome wins.
        /// </summary>
        private readonly TaskCompletionSource<(Key key, int? bpm, TimeSignature timeSignature)> taskCompletionSource = new TaskCompletionSource<(Key key, int? bpm, TimeSignature timeSignature)>();

        private IEnumerable<TimeSignature> _referenceTimeSignatures_backingField;

        /// <summary>
        /// Keeps the reference time signature records so Done can map the chosen option's ID back
        /// to a full TimeSignature.
        /// </summary>
        private IEnumerable<TimeSignature> _referenceTimeSignatures
        {
            get => _referenceTimeSignatures_backingField;
            set
            {
                if (Equals(_referenceTimeSignatures_backingField, value))
                    return;
                _referenceTimeSignatures_backingField = value;
                RaisePropertyChanged(nameof(_referenceTimeSignatures));
            }
        }


        public PlaceholderSettingsViewModel(ITransposerService transposerService, IReferenceDataService referenceDataService) : base(transposerService, referenceDataService)
        {
            CloseCommand = new RelayCommand(Close);
            DoneCommand = new RelayCommand(Done);
        }

        public ICommand CloseCommand { get; }

        public ICommand DoneCommand { get; }

        private string _titleText;
        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal)) return;

                _titleText = value;
                RaisePropertyChanged(nameof(TitleText));
            }
        }

        private List<ISelectableOption<int>> _bpms = new List<ISelectableOption<int>>();
        public List<ISelectableOption<int>> Bpms
        {
            get => _bpms;
            private set
            {
                if (Equals(_bpms, value)) return;

                _bpms = value;
                RaisePropertyChanged(nameof(Bpms));
            }
        }

        private List<ISelectableOption<int>> _timeSignatures = new List<ISelectableOption<int>>();
        public List<ISelectableOption<int>> TimeSignatures
        {
            get => _timeSignatures;
            private set
            {
                if (Equals(_timeSignatures, value)) return;

                _timeSignatures = value;
                RaisePropertyChanged(nameof(TimeSignatures));
            }
        }

        private bool _showBpmSelection;
        public bool ShowBpmSelection 
        {
            get => _showBpmSelection;
            protected set 
            { 
                if (_showBpmSelection == value) return;

                _showBpmSelection = value;
                RaisePropertyChanged();
            }
        }

        private bool _showTimeSignatureSelection;
        public bool ShowTimeSignatureSelection
        {
            get => _showTimeSignatureSelection;
            protected set
            {
                if (_showTimeSignatureSelection == value) return;

                _showTimeSignatureSelection = value;
                RaisePropertyChanged();
            }
        }

        private ISelectableOption<int> _bpm;
        public ISelectableOption<int> Bpm
        {
            get => _bpm;
            set
            {
                if (Equals(_bpm, value)) return;

                // A null assignment is ignored, so once a choice is set the list keeps its last
                // valid one. Options are matched to the choice by title.
                if (value != null)
                {
                    _bpm = value;
                    RaisePropertyChanged(nameof(Bpm));
                    foreach (var option in Bpms)
                    {
                        option.IsSelected = option.Title == _bpm.Title;
                    }
                }
            }
        }

        private ISelectableOption<int> _timeSignature;
        public ISelectableOption<int> TimeSignature
        {
            get => _timeSignature;
            set
            {
                if (Equals(_timeSignature, value)) return;

                if (value != null)
                {
                    _timeSignature = value;
                    RaisePropertyChanged(nameof(TimeSignature));
                    foreach (var option in TimeSignatures)
                    {
                        option.IsSelected = option.Title == _timeSignature.Title;
                    }
                }
            }
        }

        public override void Initialize(SetlistSong setlistSong)
        {
            InitializeReferenceKeys();
            InitializeTimeSignaturesAndBpms(setlistSong.TimeSignature, setlistSong.Bpm);

            // A song without a key takes its original key if it has one, and the key selector is
            // hidden. With no key at all, the first reference key becomes both key and original
            // key, and ShowKeySelection is not touched.
            if (setlistSong.KeyID == 0)
            {
                if (setlistSong.OriginalKeyID > 0)
                {
                    setlistSong.KeyID = setlistSong.OriginalKeyID;
                    setlistSong.Key = setlistSong.OriginalKey;
                    ShowKeySelection = false;
                }
                else
                {
                    var key = ReferenceKeys.First();
                    setlistSong.OriginalKeyID = setlistSong.KeyID = key.ID;
                    setlistSong.OriginalKey = setlistSong.Key = key.Name;
                }
            }
            else
            {
                ShowKeySelection = false;
            }

            // A missing tempo shows the tempo selector and is filled from the default picked
            // above: bpm 0 lies outside 50 to 200, so it falls back to 120.
            if (setlistSong.Bpm == 0)
            {
                ShowBpmSelection = true;
                setlistSong.Bpm = Bpm.Value;
            }

            // A missing time signature likewise shows its selector and takes the default option,
            // which is 4/4 when the reference list has it.
            if (setlistSong.TimeID == 0)
            {
                ShowTimeSignatureSelection = true;
                setlistSong.TimeID = TimeSignature.Value;
                setlistSong.TimeSignature = TimeSignature.Title;
            }

            base.Initialize(setlistSong);

            // The lists are rebuilt after base.Initialize, so the selected tempo and time
            // signature match the song's values as now filled in.
            InitializeTimeSignaturesAndBpms(setlistSong.TimeSignature, setlistSong.Bpm);
            TitleText = setlistSong.Title;
            ApplyKey(setlistSong.OriginalKey, string.Empty);
        }

        public Task<(Key key, int? bpm, TimeSignature timeSignature)> GetResultAsync() => taskCompletionSource.Task;

        protected void InitializeTimeSignaturesAndBpms(string timeSignature, decimal bpm)
        {
            _referenceTimeSignatures = ((LogicResult<List<TimeSignature>>)ReferenceDataService.GetTimeSignatures()).Payload;
            TimeSignatures = _referenceTimeSignatures.Select(ts => (ISelectableOption<int>)new SelectableOption<int>(ts.ID, ts.Name)).ToList();
            // Range(50, 151) yields 151 values, 50 through 200 inclusive.
            Bpms = System.Linq.Enumerable.Range(50, 151).Select(x => (ISelectableOption<int>)new SelectableOption<int>(x, x.ToString())).ToList();

            // A tempo that equals no option, such as 240 or a fractional 72.5, falls back to 120
            // and then to the first option.
            var selectedBpm = Bpms.FirstOrDefault(x => x.Value == bpm)
                              ?? Bpms.FirstOrDefault(x => x.Value == 120)
                              ?? Bpms.FirstOrDefault();
            Bpm = selectedBpm;

            // Time signatures are matched by name text, falling back to 4/4 and then to the first
            // entry; First throws if the reference list is empty.
            var selectedTs = TimeSignatures.FirstOrDefault(x => x.Title == timeSignature)
                             ?? TimeSignatures.FirstOrDefault(x => x.Title == "4/4")
                             ?? TimeSignatures.First();

            TimeSignature = selectedTs;
        }

        private void Close()
        {
            // Closing reports all three values as null, meaning nothing was chosen.
            taskCompletionSource.TrySetResult((null, null, null));
        }

        private void Done()
        {
            Key selectedKey = null;

            // Each value is returned only when its selector was shown; a hidden selector yields
            // null for that slot.
            if (ShowKeySelection)
            {
                // The key is looked up by its full name among the reference keys; no match gives
                // null.
                selectedKey = ReferenceKeys?.FirstOrDefault(k => k.Name == FullKeySignature);
            }

            int? selectedBpm = null;

            if (ShowBpmSelection)
            {
                selectedBpm = Bpm.Value;
            }

            TimeSignature selectedTimeSignature = null;

            if (ShowTimeSignatureSelection)
            {
                // Maps the option's Value back to the reference record by ID; SingleOrDefault
                // throws if two records share that ID.
                selectedTimeSignature = _referenceTimeSignatures.SingleOrDefault(ts => ts.ID == TimeSignature.Value);
            }

            taskCompletionSource.TrySetResult((selectedKey, selectedBpm, selectedTimeSignature));
        }
    }
}
