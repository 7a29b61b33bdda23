/*
 * Runs a section-based audio practice player for the current chart, fed by messenger messages,
 * media-control events and view commands. UpdateAsync is the main path. It fetches song details,
 * picks a part and a key-specific stem, and builds the section and part option lists. It then
 * resets the player so the next load prepares it with those sections. Audio loads lazily:
 * PlayAsync and seeks call LoadFileAsync, which uses a local stem file or downloads one with
 * progress and cancellation. A 33 ms timer, started by LoadFileAsync, copies the playhead, time
 * text and current section onto bindable properties on the main thread. Seeking must run
 * StartSeekAsync, then SeekToPercentAsync, then FinishSeekAsync; a finish that arrives mid-load is
 * deferred until the load ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Exceptions;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Timer = System.Timers.Timer;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// IsBusy, RaisePropertyChanged and Set are not declared here and come from the base view
    /// model; Dispose and OnConnectivityChanged below override base behaviour and call through to
    /// it.
    /// </summary>
    public class RehearsalMixViewModel : FormsViewModel, IRehearsalMixViewModel
    {
        #region Backing Fields

        /// <summary>
        /// Injected collaborators used for the whole lifetime of the instance; the event handlers
        /// attached to the audio controls and the audio player in the constructor are detached
        /// again in Dispose.
        /// </summary>
        private readonly IAccountProvider _accountProvider;
        private readonly IRehearsalMixService _rehearsalMixService;
        private readonly IAudioPlayer _audioPlayer;
        private readonly IAudioControls _audioControls;
        private readonly IRehearsalMixCustomizationsService _rehearsalMixCustomizationsService;
        private readonly IImageCacheService _imageCacheService;

        /// <summary>
        /// Read only through IsExpanded, whose setter writes it with Set and then re-runs
        /// ShowErrorView.
        /// </summary>
        private bool _isExpanded;
        private RehearsalMixErrorState _errorState;

        /// <summary>
        /// Storage for the private change-notifying properties below; the rest of the class goes
        /// through those properties, so equal assignments are swallowed by each setter's equality
        /// check.
        /// </summary>
        private bool _isEnabledBackingField;
        private UpdateRehearsalMixMessage _savedUpdateRehearsalMixMessageBackingField;
        private int _keyIDBackingField;
        private int _setlistSongIDBackingField;
        private int _demoSetlistSongIDBackingField;
        private SongDetails _songDetailsBackingField;
        private IReadOnlyList<AudioSection> _audioSectionsBackingField;
        private IReadOnlyList<AudioSection> _referenceAudioSectionsBackingField;
        private IReadOnlyList<AudioSection> _previewSectionsBackingField;
        private Stem _currentStemBackingField;
        private bool _playerIsReadyBackingField;
        private bool _isSelectingStemBackingField;
        private bool _isFileLoadingBackingField;
        private bool _isFileLoadedBackingField;
        private bool _hasAudioPlayedBackingField;
        private bool _shouldPlayAfterUpdateBackingField;
        private int _currentSectionIndexBackingField;
        private int _seekStartedSectionIndexBackingField;
        private int _currentSeekSectionIndexBackingField;
        private bool _isSeekingBackingField;
        private bool _wasPlayingWhenSeekStartedBackingField;
        private bool _shouldFinishSeekingWhenFileLoadsBackingField;
        private long _previewStartMillisBackingField;
        private long _previewEndMillisBackingField;
        private int _previewStartSectionIndexBackingField;
        private string _albumArtworkFilePathBackingField;
        private RehearsalMixCustomizations _rehearsalMixCustomizationsBackingField;
        /// <summary>
        /// Pairs of stem ID and mix string ("up" or "minus", the same strings _mixType yields)
        /// known to be on the device; filled by PopulatePartCategories and appended by
        /// LoadFileAsync after a file path is obtained.
        /// </summary>
        private List<(int StemID, string MixType)> _offlineStemsBackingField;
        private Stream _darkPlaceholderImageStreamBackingField;
        private Stream _lightPlaceholderImageStreamBackingField;
        /// <summary>
        /// Replaced with a new source for every download started in LoadFileAsync; UpdateAsync and
        /// Dispose cancel whichever source is current.
        /// </summary>
        private CancellationTokenSource _fileDownloadCancellationTokenBackingField;
        private bool _restartWhenEnabledBackingField;
        private bool _ignoreSectionUpdateBackingField;

        private bool _isDownloadingBackingField;
        private double _loadingProgressBackingField;
        private ObservableCollection<AudioSectionOption> _setlistSectionsBackingField;
        private ObservableCollection<PartCategoryOption> _partCategoriesBackingField;
        private ObservableCollection<PartOption> _partsBackingField;
        private string _albumUrlBackingField;
        private string _titleBackingField;
        private string _artistBackingField;
        private bool _isCustomArrangementBackingField;
        private byte[] _waveformBytesBackingField;
        private long _referenceTrackDurationMillisBackingField;
        private long _arrangementDurationMillisBackingField;
        private bool _updateSectionsTriggerBackingField;
        private bool _hasErrorsBackingField;
        private bool _showDefaultErrorViewBackingField;
        private bool _showExtendedErrorViewBackingField;
        private string _errorMessageBackingField;
        private string _errorMessageExtendedBackingField;
        private string _errorImageSourceBackingField;
        private double _playheadPercentageBackingField;
        /// <summary>
        /// Starts as "0:00" so the time label shows a zero position before the timer's first tick.
        /// </summary>
        private string _timeFormattedBackingField = "0:00";
        private bool _isPlayingBackingField;
        private bool _isLoopingBackingField;
        private bool _isReferenceTrackBackingField;
        private bool _rehearsalMixUnavailableBackingField;
        private bool _isUpMixBackingField;
        private bool _isPreviewBackingField;
        private double _previewLeadingPercentageBackingField;
        private double _previewTrailingPercentageBackingField;
        private double _previewLengthPercentageBackingField;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Private state is wrapped in properties that raise PropertyChanged under their own member
        /// name and ignore assignments of an equal value, so setting the same flag twice notifies
        /// once.
        /// </summary>
        private bool _isEnabled
        {
            get => _isEnabledBackingField;
            set
            {
                if (_isEnabledBackingField == value) return;
                _isEnabledBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Last update message received, kept even while the player is disabled; the toggle
        /// handler, Retry and OnConnectivityChanged replay it through
        /// HandleUpdateRehearsalMixMessage or UpdateAsync.
        /// </summary>
        private UpdateRehearsalMixMessage _savedUpdateRehearsalMixMessage
        {
            get => _savedUpdateRehearsalMixMessageBackingField;
            set
            {
                if (Equals(_savedUpdateRehearsalMixMessageBackingField, value)) return;
                _savedUpdateRehearsalMixMessageBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Current key; GetStem prefers a stem in this key and falls back to any stem for the same
        /// part.
        /// </summary>
        private int _keyID
        {
            get => _keyIDBackingField;
            set
            {
                if (_keyIDBackingField == value) return;
                _keyIDBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Zero (the default) means the chart is not played from a setlist, which makes
        /// previous/next media buttons restart the song instead of changing charts.
        /// </summary>
        private int _setlistSongID
        {
            get => _setlistSongIDBackingField;
            set
            {
                if (_setlistSongIDBackingField == value) return;
                _setlistSongIDBackingField = value;
                RaisePropertyChanged();
            }
        }

        private int _demoSetlistSongID
        {
            get => _demoSetlistSongIDBackingField;
            set
            {
                if (_demoSetlistSongIDBackingField == value) return;
                _demoSetlistSongIDBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null means no song is loaded; UpdateAudioControls, LoadFileAsync and
        /// HandleSectionsUpdateMessage return early on null, and ShowErrorView uses it to choose
        /// the expanded error view.
        /// </summary>
        private SongDetails _songDetails
        {
            get => _songDetailsBackingField;
            set
            {
                if (Equals(_songDetailsBackingField, value)) return;
                _songDetailsBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sections in the current arrangement order; their summed lengths become
        /// ArrangementDurationMillis in UpdateAudioSections.
        /// </summary>
        private IReadOnlyList<AudioSection> _audioSections
        {
            get => _audioSectionsBackingField;
            set
            {
                if (Equals(_audioSectionsBackingField, value)) return;
                _audioSectionsBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The song's original sections, used as templates when a section is inserted into the
        /// arrangement.
        /// </summary>
        private IReadOnlyList<AudioSection> _referenceAudioSections
        {
            get => _referenceAudioSectionsBackingField;
            set
            {
                if (Equals(_referenceAudioSectionsBackingField, value)) return;
                _referenceAudioSectionsBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sections clipped to the preview window, with start and end times relative to the preview
        /// start; only filled when IsPreview is true.
        /// </summary>
        private IReadOnlyList<AudioSection> _previewSections
        {
            get => _previewSectionsBackingField;
            set
            {
                if (Equals(_previewSectionsBackingField, value)) return;
                _previewSectionsBackingField = value;
                RaisePropertyChanged();
            }
        }

        private Stem _currentStem
        {
            get => _currentStemBackingField;
            set
            {
                if (Equals(_currentStemBackingField, value)) return;
                _currentStemBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Created in the constructor, so its callback runs on the synchronization context captured
        /// there and forwards each download progress value to LoadingProgress.
        /// </summary>
        private Progress<double> _fileLoadingProgress { get; }

        private Timer _timer { get; }

        /// <summary>
        /// False until PrepareAsync has handed the player a file and the section list; while true,
        /// LoadFileAsync only swaps the file. UpdateAsync resets it for every fetched song.
        /// </summary>
        private bool _playerIsReady
        {
            get => _playerIsReadyBackingField;
            set
            {
                if (_playerIsReadyBackingField == value) return;
                _playerIsReadyBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reentrancy guard shared by PartSelectedAsync and TryToggleMixAsync; both set it on entry
        /// and clear it in a finally block, so a second tap during a stem change is ignored.
        /// </summary>
        private bool _isSelectingStem
        {
            get => _isSelectingStemBackingField;
            set
            {
                if (_isSelectingStemBackingField == value) return;
                _isSelectingStemBackingField = value;
                RaisePropertyChanged();
            }
        }

        private bool _isFileLoading
        {
            get => _isFileLoadingBackingField;
            set
            {
                if (_isFileLoadingBackingField == value) return;
                _isFileLoadingBackingField = value;
                RaisePropertyChanged();
            }
        }

        private bool _isFileLoaded
        {
            get => _isFileLoadedBackingField;
            set
            {
                if (_isFileLoadedBackingField == value) return;
                _isFileLoadedBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stays false until the first PlayAsync; both UpdateAudioControls overloads that talk to
        /// the media controls return immediately while it is false.
        /// </summary>
        private bool _hasAudioPlayed
        {
            get => _hasAudioPlayedBackingField;
            set
            {
                if (_hasAudioPlayedBackingField == value) return;
                _hasAudioPlayedBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set when playback ends in the background inside a setlist; UpdateAsync folds it into
        /// wasPlaying so the next chart starts playing, then clears it.
        /// </summary>
        private bool _shouldPlayAfterUpdate
        {
            get => _shouldPlayAfterUpdateBackingField;
            set
            {
                if (_shouldPlayAfterUpdateBackingField == value) return;
                _shouldPlayAfterUpdateBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Index into Sections, which covers the full arrangement; the timer adds
        /// _previewStartSectionIndex to the player's index to map preview playback back into this
        /// range.
        /// </summary>
        private int _currentSectionIndex
        {
            get => _currentSectionIndexBackingField;
            set
            {
                if (_currentSectionIndexBackingField == value) return;
                _currentSectionIndexBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Section index captured by StartSeekAsync; FinishSeekAsync compares it with
        /// _currentSeekSectionIndex to decide whether looping must be switched off.
        /// </summary>
        private int _seekStartedSectionIndex
        {
            get => _seekStartedSectionIndexBackingField;
            set
            {
                if (_seekStartedSectionIndexBackingField == value) return;
                _seekStartedSectionIndexBackingField = value;
                RaisePropertyChanged();
            }
        }

        private int _currentSeekSectionIndex
        {
            get => _currentSeekSectionIndexBackingField;
            set
            {
                if (_currentSeekSectionIndexBackingField == value) return;
                _currentSeekSectionIndexBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// While true, timer ticks leave IsPlaying and the current section alone, so the dragged
        /// thumb is not overwritten by the player's position.
        /// </summary>
        private bool _isSeeking
        {
            get => _isSeekingBackingField;
            set
            {
                if (_isSeekingBackingField == value) return;
                _isSeekingBackingField = value;
                RaisePropertyChanged();
            }
        }

        private bool _wasPlayingWhenSeekStarted
        {
            get => _wasPlayingWhenSeekStartedBackingField;
            set
            {
                if (_wasPlayingWhenSeekStartedBackingField == value) return;
                _wasPlayingWhenSeekStartedBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set when the thumb is released before the file is loaded; LoadFileAsync checks it at the
        /// end and calls FinishSeekAsync with force.
        /// </summary>
        private bool _shouldFinishSeekingWhenFileLoads
        {
            get => _shouldFinishSeekingWhenFileLoadsBackingField;
            set
            {
                if (_shouldFinishSeekingWhenFileLoadsBackingField == value) return;
                _shouldFinishSeekingWhenFileLoadsBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Preview window bounds in arrangement milliseconds, taken from the stem by
        /// PrepareNewSong; the start is added to the player's playhead everywhere a position is
        /// shown.
        /// </summary>
        private long _previewStartMillis
        {
            get => _previewStartMillisBackingField;
            set
            {
                if (_previewStartMillisBackingField == value) return;
                _previewStartMillisBackingField = value;
                RaisePropertyChanged();
            }
        }

        private long _previewEndMillis
        {
            get => _previewEndMillisBackingField;
            set
            {
                if (_previewEndMillisBackingField == value) return;
                _previewEndMillisBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Index of the first full-arrangement section that overlaps the preview window; zero
        /// outside preview mode.
        /// </summary>
        private int _previewStartSectionIndex
        {
            get => _previewStartSectionIndexBackingField;
            set
            {
                if (_previewStartSectionIndexBackingField == value) return;
                _previewStartSectionIndexBackingField = value;
                RaisePropertyChanged();
            }
        }

        private string _albumArtworkFilePath
        {
            get => _albumArtworkFilePathBackingField;
            set
            {
                if (string.Equals(_albumArtworkFilePathBackingField, value, StringComparison.Ordinal)) return;
                _albumArtworkFilePathBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Derived from IsUpMix; these exact strings are passed to the stem file service calls and
        /// stored in _offlineStems.
        /// </summary>
        private string _mixType => IsUpMix ? "up" : "minus";

        private RehearsalMixCustomizations _rehearsalMixCustomizations
        {
            get => _rehearsalMixCustomizationsBackingField;
            set
            {
                if (Equals(_rehearsalMixCustomizationsBackingField, value)) return;
                _rehearsalMixCustomizationsBackingField = value;
                RaisePropertyChanged();
            }
        }

        private List<(int StemID, string MixType)> _offlineStems
        {
            get => _offlineStemsBackingField;
            set
            {
                if (Equals(_offlineStemsBackingField, value)) return;
                _offlineStemsBackingField = value;
                RaisePropertyChanged();
            }
        }

        private Stream _darkPlaceholderImageStream
        {
            get => _darkPlaceholderImageStreamBackingField;
            set
            {
                if (Equals(_darkPlaceholderImageStreamBackingField, value)) return;
                _darkPlaceholderImageStreamBackingField = value;
                RaisePropertyChanged();
            }
        }

        private Stream _lightPlaceholderImageStream
        {
            get => _lightPlaceholderImageStreamBackingField;
            set
            {
                if (Equals(_lightPlaceholderImageStreamBackingField, value)) return;
                _lightPlaceholderImageStreamBackingField = value;
                RaisePropertyChanged();
            }
        }

        private CancellationTokenSource _fileDownloadCancellationToken
        {
            get => _fileDownloadCancellationTokenBackingField;
            set
            {
                if (Equals(_fileDownloadCancellationTokenBackingField, value)) return;
                _fileDownloadCancellationTokenBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by HandleRestartMessage and consumed by the next HandleUpdateRehearsalMixMessage,
        /// which then seeks to the start with looping off.
        /// </summary>
        private bool _restartWhenEnabled
        {
            get => _restartWhenEnabledBackingField;
            set
            {
                if (_restartWhenEnabledBackingField == value) return;
                _restartWhenEnabledBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// While true, the timer does not move the highlighted section; set during restarts and
        /// cleared by PlayAsync and FinishSeekAsync.
        /// </summary>
        private bool _ignoreSectionUpdate
        {
            get => _ignoreSectionUpdateBackingField;
            set
            {
                if (_ignoreSectionUpdateBackingField == value) return;
                _ignoreSectionUpdateBackingField = value;
                RaisePropertyChanged();
            }
        }

        #endregion


        /// <summary>
        /// 33 ms between timer ticks gives about 30 UI refreshes per second (1000 / 33 ≈ 30.3).
        /// </summary>
        private const double UI_UPDATE_INTERVAL_MILLIS = 33;
        /// <summary>
        /// Milliseconds of playhead position after which the previous-song media button restarts
        /// the current song; at 1200 ms inside a setlist it goes to the previous chart, at 1800 ms
        /// it restarts.
        /// </summary>
        private const double PREVIOUS_SONG_THRESHOLD = 1500;

        /// <summary>
        /// Wiring order is progress reporter, commands, messenger registrations, player and
        /// media-control events, then the timer, which is created stopped. IsBusy starts true and
        /// is cleared at the end of UpdateAsync.
        /// </summary>
        public RehearsalMixViewModel(IRehearsalMixService rehearsalMixService, IAudioPlayer audioPlayer, IAudioControls audioControls, IAccountProvider accountProvider, IRehearsalMixCustomizationsService rehearsalMixCustomizationsService, IImageCacheService imageCacheService)
        {
            _rehearsalMixService = rehearsalMixService;
            _audioPlayer = audioPlayer;
            _audioControls = audioControls;
            _accountProvider = accountProvider;
            _rehearsalMixCustomizationsService = rehearsalMixCustomizationsService;
            _imageCacheService = imageCacheService;

            _fileLoadingProgress = new Progress<double>(x => LoadingProgress = x);

            PartCategorySelectedCommand = new RelayCommand<PartCategoryOption>(PartCategorySelected);
            // Async commands are wrapped in async lambdas, so the command returns at the first
            // await and exceptions surface from the lambda rather than to the caller.
            PartSelectedCommand = new RelayCommand<PartOption>(async part => await PartSelectedAsync(part));
            PlayPauseCommand = new RelayCommand(async () => await PlayPauseAsync());
            RestartCommand = new RelayCommand(async () => await RestartAsync());
            RetryCommand = new RelayCommand(Retry);
            ToggleLoopCommand = new RelayCommand(ToggleLoop);
            ToggleMixCommand = new RelayCommand(async () => await TryToggleMixAsync());

            // Each registration here has a matching Unregister in Dispose; adding a message type
            // means adding both.
            App.Messenger.Register<RehearsalMixPlayerToggleUpdatedMessage>(this, HandleRehearsalMixPlayerToggleUpdatedMessage);
            App.Messenger.Register<UpdateRehearsalMixMessage>(this, HandleUpdateRehearsalMixMessage);
            App.Messenger.Register<RehearsalMixSectionPushMessage>(this, HandleSectionPushMessage);
            App.Messenger.Register<RehearsalMixSectionsUpdateMessage>(this, HandleSectionsUpdateMessage);
            App.Messenger.Register<RehearsalMixRestartMessage>(this, HandleRestartMessage);

            _audioControls.AudioControlEvent += OnAudioControlEvent;

            _audioPlayer.SectionLooped += OnSectionLooped;
            _audioPlayer.PlaybackCompleted += OnPlaybackCompleted;

            // The timer is not started here; LoadFileAsync starts it after a load attempt, and the
            // toggle handler restarts it when a file is already loaded.
            _timer = new Timer(UI_UPDATE_INTERVAL_MILLIS);
            _timer.Elapsed += TimerElapsed;

            // Initial enabled state comes from the shared chart customizations and is re-read on
            // every player toggle message.
            _isEnabled = FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled;
            ErrorState = RehearsalMixErrorState.None;
            IsBusy = true;
        }

        #region Commands

        public ICommand PartCategorySelectedCommand { get; }
        public ICommand PartSelectedCommand { get; }
        public ICommand PlayPauseCommand { get; }
        public ICommand RestartCommand { get; }
        public ICommand RetryCommand { get; }
        public ICommand ToggleLoopCommand { get; }
        public ICommand ToggleMixCommand { get; }

        #endregion

        #region UI Bindings

        /// <summary>
        /// ShowLoadingBar depends on this value, so a change raises it as well.
        /// </summary>
        public bool IsDownloading
        {
            get => _isDownloadingBackingField;
            private set
            {
                if (_isDownloadingBackingField == value) return;
                _isDownloadingBackingField = value;

                RaisePropertyChanged(nameof(ShowLoadingBar));
                RaisePropertyChanged();
            }
        }

        public double LoadingProgress
        {
            get => _loadingProgressBackingField;
            private set
            {
                if (_loadingProgressBackingField == value) return;
                _loadingProgressBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// One option per arrangement section; PopulateSections replaces the whole collection
        /// rather than editing it, so views rebind on each sections update.
        /// </summary>
        public ObservableCollection<AudioSectionOption> Sections
        {
            get => _setlistSectionsBackingField;
            private set
            {
                if (Equals(_setlistSectionsBackingField, value)) return;
                _setlistSectionsBackingField = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<PartCategoryOption> PartCategories
        {
            get => _partCategoriesBackingField;
            private set
            {
                if (Equals(_partCategoriesBackingField, value)) return;
                _partCategoriesBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Points at the selected category's Parts collection rather than a copy, so selection
        /// flags set through either reference are the same objects.
        /// </summary>
        public ObservableCollection<PartOption> Parts
        {
            get => _partsBackingField;
            private set
            {
                if (Equals(_partsBackingField, value)) return;
                _partsBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string AlbumUrl
        {
            get => _albumUrlBackingField;
            private set
            {
                if (string.Equals(_albumUrlBackingField, value, StringComparison.Ordinal)) return;
                _albumUrlBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string Title
        {
            get => _titleBackingField;
            private set
            {
                if (string.Equals(_titleBackingField, value, StringComparison.Ordinal)) return;
                _titleBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string Artist
        {
            get => _artistBackingField;
            private set
            {
                if (string.Equals(_artistBackingField, value, StringComparison.Ordinal)) return;
                _artistBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ShowOriginalWaveform is derived from this, so both are raised.
        /// </summary>
        public bool IsCustomArrangement
        {
            get => _isCustomArrangementBackingField;
            private set
            {
                if (_isCustomArrangementBackingField == value) return;
                _isCustomArrangementBackingField = value;
                RaisePropertyChanged(nameof(ShowOriginalWaveform));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows the original waveform unless the arrangement is custom and the account has the
        /// subscription; for example, a custom arrangement without the subscription still shows it.
        /// </summary>
        public bool ShowOriginalWaveform => !IsCustomArrangement || !_accountProvider.HasRehearsalMixSubscription;

        /// <summary>
        /// Arrays compare by reference here, so every newly downloaded array raises a change even
        /// if its contents match the previous one.
        /// </summary>
        public byte[] WaveformBytes
        {
            get => _waveformBytesBackingField;
            private set
            {
                if (Equals(_waveformBytesBackingField, value)) return;
                _waveformBytesBackingField = value;
                RaisePropertyChanged();
            }
        }

        public long ReferenceTrackDurationMillis
        {
            get => _referenceTrackDurationMillisBackingField;
            private set
            {
                if (_referenceTrackDurationMillisBackingField == value) return;
                _referenceTrackDurationMillisBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Total arrangement length in milliseconds, set from the message duration in UpdateAsync
        /// and from the section sum in UpdateAudioSections; it is the divisor for every playhead
        /// and section percentage.
        /// </summary>
        public long ArrangementDurationMillis
        {
            get => _arrangementDurationMillisBackingField;
            set
            {
                if (_arrangementDurationMillisBackingField == value) return;
                _arrangementDurationMillisBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The loading bar is hidden whenever an error is showing, even while a download flag is
        /// still set.
        /// </summary>
        public bool ShowLoadingBar => IsDownloading && !HasErrors;

        /// <summary>
        /// Flipped on every section update; its value means nothing, and the flip only gives bound
        /// views a change notification to redraw sections.
        /// </summary>
        public bool SectionUpdateTrigger
        {
            get => _updateSectionsTriggerBackingField;
            private set
            {
                if (_updateSectionsTriggerBackingField == value) return;
                _updateSectionsTriggerBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Writes the field with broadcast off, then derives HasErrors, the image and the message
        /// for the three error states. The default case clears only the message and leaves the last
        /// image in place. ShowErrorView must run after HasErrors is updated because it reads it.
        /// </summary>
        public RehearsalMixErrorState ErrorState
        {
            get => _errorState;
            private set
            {
                if (_errorState == value) return;
                Set(ref _errorState, value, false);

                // Any state other than None counts as an error.
                HasErrors = value != RehearsalMixErrorState.None;
                switch (value)
                {
                    case RehearsalMixErrorState.Offline:
                        ErrorImageSource = "offline.svg";
                        ErrorMessage = AppResources.DeviceOfflineText;
                        break;
                    case RehearsalMixErrorState.DownloadFailed:
                        ErrorImageSource = "exclamationWithCircle.svg";
                        ErrorMessage = AppResources.DownloadErrorText;
                        break;
                    case RehearsalMixErrorState.PlayFailed:
                        ErrorImageSource = "exclamationWithCircle.svg";
                        ErrorMessage = AppResources.PlayErrorText;
                        break;
                    default:
                        ErrorMessage = string.Empty;
                        break;
                }

                ShowErrorView();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changing expansion re-runs ShowErrorView, because which error view is visible depends on
        /// it.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                Set(ref _isExpanded, value, false);
                ShowErrorView();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Also raises ShowLoadingBar, which hides while errors exist.
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrorsBackingField;
            private set
            {
                if (_hasErrorsBackingField == value) return;
                _hasErrorsBackingField = value;

                RaisePropertyChanged(nameof(ShowLoadingBar));
                RaisePropertyChanged();
            }
        }

        public bool ShowDefaultErrorView
        {
            get => _showDefaultErrorViewBackingField;
            private set
            {
                if (_showDefaultErrorViewBackingField == value) return;
                _showDefaultErrorViewBackingField = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowExpandedErrorView
        {
            get => _showExtendedErrorViewBackingField;
            private set
            {
                if (_showExtendedErrorViewBackingField == value) return;
                _showExtendedErrorViewBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessageBackingField;
            private set
            {
                if (string.Equals(_errorMessageBackingField, value, StringComparison.Ordinal)) return;
                _errorMessageBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMessageExtended
        {
            get => _errorMessageExtendedBackingField;
            private set
            {
                if (string.Equals(_errorMessageExtendedBackingField, value, StringComparison.Ordinal)) return;
                _errorMessageExtendedBackingField = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorImageSource
        {
            get => _errorImageSourceBackingField;
            private set
            {
                if (string.Equals(_errorImageSourceBackingField, value, StringComparison.Ordinal)) return;
                _errorImageSourceBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fraction from 0 to 1 of the arrangement, written by the timer on each tick.
        /// </summary>
        public double PlayheadPercentage
        {
            get => _playheadPercentageBackingField;
            private set
            {
                if (_playheadPercentageBackingField == value) return;
                _playheadPercentageBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Formatted as minutes and zero-padded seconds from the arrangement position; 75 000 ms
        /// becomes "1:15".
        /// </summary>
        public string TimeFormatted
        {
            get => _timeFormattedBackingField;
            private set
            {
                if (string.Equals(_timeFormattedBackingField, value, StringComparison.Ordinal)) return;
                _timeFormattedBackingField = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPlaying
        {
            get => _isPlayingBackingField;
            private set
            {
                if (_isPlayingBackingField == value) return;
                _isPlayingBackingField = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLooping
        {
            get => _isLoopingBackingField;
            private set
            {
                if (_isLoopingBackingField == value) return;
                _isLoopingBackingField = value;
                RaisePropertyChanged();
            }
        }

        public bool IsReferenceTrack
        {
            get => _isReferenceTrackBackingField;
            private set
            {
                if (_isReferenceTrackBackingField == value) return;
                _isReferenceTrackBackingField = value;
                RaisePropertyChanged();
            }
        }

        public bool RehearsalMixUnavailable
        {
            get => _rehearsalMixUnavailableBackingField;
            set
            {
                if (_rehearsalMixUnavailableBackingField == value) return;
                _rehearsalMixUnavailableBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Also raises _mixType so anything observing the derived mix string is notified.
        /// </summary>
        public bool IsUpMix
        {
            get => _isUpMixBackingField;
            private set
            {
                if (_isUpMixBackingField == value) return;
                _isUpMixBackingField = value;
                RaisePropertyChanged(nameof(_mixType));
                RaisePropertyChanged();
            }
        }

        public bool IsPreview
        {
            get => _isPreviewBackingField;
            private set
            {
                if (_isPreviewBackingField == value) return;
                _isPreviewBackingField = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The three preview fractions are set together by PrepareNewSong and always add up to 1.
        /// </summary>
        public double PreviewLeadingPercentage
        {
            get => _previewLeadingPercentageBackingField;
            private set
            {
                if (_previewLeadingPercentageBackingField == value) return;
                _previewLeadingPercentageBackingField = value;
                RaisePropertyChanged();
            }
        }

        public double PreviewTrailingPercentage
        {
            get => _previewTrailingPercentageBackingField;
            private set
            {
                if (_previewTrailingPercentageBackingField == value) return;
                _previewTrailingPercentageBackingField = value;
                RaisePropertyChanged();
            }
        }

        public double PreviewLengthPercentage
        {
            get => _previewLengthPercentageBackingField;
            private set
            {
                if (_previewLengthPercentageBackingField == value) return;
                _previewLengthPercentageBackingField = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Tears down in this order: reset the media controls, drop messenger and event
        /// subscriptions, stop the timer, pause if playing, cancel any download, then run the base
        /// dispose. The pause call is started without being awaited.
        /// </summary>
        public override void Dispose()
        {
            _audioControls.Reset();
            _audioControls.AudioControlEvent -= OnAudioControlEvent;

            App.Messenger.Unregister<RehearsalMixPlayerToggleUpdatedMessage>(this, HandleRehearsalMixPlayerToggleUpdatedMessage);
            App.Messenger.Unregister<UpdateRehearsalMixMessage>(this, HandleUpdateRehearsalMixMessage);
            App.Messenger.Unregister<RehearsalMixSectionPushMessage>(this, HandleSectionPushMessage);
            App.Messenger.Unregister<RehearsalMixSectionsUpdateMessage>(this, HandleSectionsUpdateMessage);
            App.Messenger.Unregister<RehearsalMixRestartMessage>(this, HandleRestartMessage);

            _timer.Stop();
            _timer.Elapsed -= TimerElapsed;

            _audioPlayer.SectionLooped -= OnSectionLooped;
            _audioPlayer.PlaybackCompleted -= OnPlaybackCompleted;

            if (IsPlaying) _audioPlayer.PauseAsync(false);

            _fileDownloadCancellationToken?.Cancel();

            base.Dispose();
        }

        /// <summary>
        /// Runs as async void after the base handler and does three things: updates each part's
        /// online flag, reloads content if the song was unavailable, and fetches a missing
        /// waveform.
        /// </summary>
        protected override async void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();

            if (PartCategories != null)
            {
                foreach (var category in PartCategories)
                {
                    foreach (var part in category?.Parts)
                    {
                        // Each part option gets the new connectivity state, which the part picker
                        // uses alongside its offline-availability flag.
                        part.IsDeviceOnline = App.Connectivity.IsConnected;
                    }
                }
            }

            // if the song has changed, we want to repopulate everything with offline content
            if (RehearsalMixUnavailable && _savedUpdateRehearsalMixMessage != null)
            {
                // Replays the saved message so a song that was unavailable gets its details and
                // sections loaded once connectivity changes.
                await UpdateAsync(_savedUpdateRehearsalMixMessage);
            }

            // Runs on every connectivity change; it only downloads when the waveform is empty and
            // a stem is selected.
            await UpdateWaveformIfNeededAsync();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses the action from IsPlaying, which the timer refreshes from the player on each
        /// tick outside seeks.
        /// </summary>
        public async Task PlayPauseAsync()
        {
            if (IsPlaying) await PauseAsync();
            else await PlayAsync();
        }

        /// <summary>
        /// Loads the stem on demand. If a load is already running, no second load starts and play
        /// is requested right away. A failed load skips playing altogether.
        /// </summary>
        private async Task PlayAsync()
        {
            var canPlay = true;
            if (!_isFileLoaded && !_isFileLoading) canPlay = await LoadFileAsync();
            if (canPlay)
            {
                // Lets the timer follow the player's section again after a restart set the ignore
                // flag.
                _ignoreSectionUpdate = false;
                _hasAudioPlayed = true;
                await _audioPlayer.PlayAsync();
                // Playback speed defaults to 1 for a playing status in the short overload.
                UpdateAudioControls(true);
            }
        }

        /// <summary>
        /// showAsPlaying goes both to the player and to the media controls' playing flag, while the
        /// reported speed is always 0.
        /// </summary>
        private async Task PauseAsync(bool showAsPlaying = false)
        {
            await _audioPlayer.PauseAsync(showAsPlaying);
            UpdateAudioControls(showAsPlaying, 0);
        }

        /// <summary>
        /// With an error, the controls first get a paused status. Then the expanded error view
        /// shows only when the panel is expanded and no song details exist; every other error case
        /// shows the default view. Without an error, both views hide.
        /// </summary>
        private void ShowErrorView()
        {
            if (HasErrors)
            {
                UpdateAudioControls(false);

                if (IsExpanded && _songDetails == null)
                {
                    ShowExpandedErrorView = true;
                    ShowDefaultErrorView = false;
                }
                else if (IsExpanded && _songDetails != null)
                {
                    ShowDefaultErrorView = true;
                    ShowExpandedErrorView = false;
                }
                else if (!IsExpanded)
                {
                    ShowDefaultErrorView = true;
                    ShowExpandedErrorView = false;
                }
            }
            else
            {
                ShowDefaultErrorView = false;
                ShowExpandedErrorView = false;
            }
        }

        /// <summary>
        /// Records where the drag began. It only ever sets the was-playing flag to true;
        /// FinishSeekAsync clears it. The method has no awaits and completes synchronously.
        /// </summary>
        public async Task StartSeekAsync()
        {
            _seekStartedSectionIndex = _currentSectionIndex;
            _isSeeking = true;

            if (IsPlaying)
            {
                _wasPlayingWhenSeekStarted = true;
            }
        }

        /// <summary>
        /// The first branch defers the finish while the file is missing. LoadFileAsync then calls
        /// back with force true, so the deferred call skips the loaded check.
        /// </summary>
        public async Task FinishSeekAsync(bool force)
        {
            if (!_isFileLoaded && !force)
            {
                // if the file is in the process of loading when the thumb is released, we can't immediately finish seeking our
                // audio player. We'll set this flag and check it after the file has been loaded.
                _shouldFinishSeekingWhenFileLoads = true;
                return;
            }

            // Playback resumes only if it was running when the drag began.
            if (_wasPlayingWhenSeekStarted)
                await _audioPlayer.PlayAsync();
            _wasPlayingWhenSeekStarted = false;

            // Ending the drag in a different section cancels looping; a drag from section 2 to
            // section 4 turns looping off, while one that stays in section 2 keeps it.
            if (_seekStartedSectionIndex != _currentSeekSectionIndex)
                IsLooping = _audioPlayer.Looping = false;

            // Timer ticks that fall inside this 100 ms wait still see _isSeeking and leave
            // IsPlaying and the section untouched; the media controls and the ignore flag are
            // updated only afterwards.
            await Task.Delay(100);
            _isSeeking = false;
            UpdateAudioControls(IsPlaying);
            _ignoreSectionUpdate = false;
        }

        /// <summary>
        /// Converts a thumb fraction into a section index and an offset within that section. With
        /// sections of 30 000, 20 000 and 40 000 ms and a 90 000 ms arrangement, 0.5 gives 45 000
        /// ms. That passes section 0 (30 000) and lands in section 1 at offset 15 000.
        /// </summary>
        public async Task SeekToPercentAsync(double percent)
        {
            var position = (long)(ArrangementDurationMillis * percent);
            position = position.Clamp(0, ArrangementDurationMillis);
            // In preview mode, a position outside the preview window is ignored entirely, so the
            // thumb cannot move playback outside it.
            if (IsPreview && (position < _previewStartMillis || position > _previewEndMillis)) return;

            var sectionIndex = 0;
            var sectionPosition = 0L;

            // Preview section times are relative to the preview start, so the running total starts
            // at the preview start to stay comparable with the arrangement position.
            var aggregateLength = _previewStartMillis;
            var sections = (IsPreview ? _previewSections : _audioSections);
            for (var i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                // The comparison is strict, so a position exactly on a boundary stays at the end
                // of the earlier section; 30 000 ms with a 30 000 ms first section gives section 0
                // at offset 30 000.
                if (aggregateLength + section.LengthMillis < position)
                {
                    aggregateLength += section.LengthMillis;
                }
                else
                {
                    sectionIndex = i;
                    sectionPosition = position - aggregateLength;
                    break;
                }
            }

            // Stored even when the seek itself cannot run yet, so FinishSeekAsync can still
            // compare sections.
            _currentSeekSectionIndex = sectionIndex;

            // Seeks immediately when loaded, or loads first when idle; when a load is already
            // running, only the section index is recorded and the player is not moved.
            if (_isFileLoaded)
            {
                await _audioPlayer.SeekAsync(sectionIndex, sectionPosition);
            }
            else if (!_isFileLoading)
            {
                var loaded = await LoadFileAsync();
                if (loaded) await _audioPlayer.SeekAsync(sectionIndex, sectionPosition);
            }
        }

        /// <summary>
        /// Timer ticks arrive on a pool thread, so all bindable updates are marshalled to the main
        /// thread. With a 60 000 ms preview start, a 15 000 ms playhead and a 200 000 ms
        /// arrangement, the percentage is 0.375 and the time is "1:15". A zero arrangement length
        /// yields a non-finite double rather than an exception.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e) => Device.BeginInvokeOnMainThread(() =>
        {
            if (!_isSeeking)
                IsPlaying = _audioPlayer.IsPlaying;

            var playheadPosition = (double)_audioPlayer.PlayheadPosition;
            var percent = (playheadPosition + _previewStartMillis) / ArrangementDurationMillis;
            PlayheadPercentage = percent;
            TimeFormatted = TimeSpan.FromMilliseconds(playheadPosition + _previewStartMillis).ToString(@"m\:ss");
            // The player reports indices within its own section list, so the preview start index
            // is added before comparing with the full-arrangement index.
            if (!_isSeeking && !_ignoreSectionUpdate && _currentSectionIndex != _audioPlayer.CurrentSectionIndex + _previewStartSectionIndex)
                UpdateCurrentSection(_audioPlayer.CurrentSectionIndex + _previewStartSectionIndex);
        });

        /// <summary>
        /// Handles external media-control events. Play and pause first retry when an error is
        /// showing, then act only if the state differs. Previous and next move through the setlist
        /// only for setlist charts; previous also requires the playhead to be within the 1.5 s
        /// threshold. Otherwise the song restarts.
        /// </summary>
        private async void OnAudioControlEvent(object sender, AudioControlsEvent e)
        {
            switch (e.Type)
            {
                case AudioControlsEventType.Play:
                    if (HasErrors) Retry();
                    if (!IsPlaying) await PlayAsync();
                    break;
                case AudioControlsEventType.Pause:
                    if (HasErrors) Retry();
                    if (IsPlaying) await PauseAsync();
                    break;
                case AudioControlsEventType.PreviousSong:
                    if (_setlistSongID == default || _audioPlayer.PlayheadPosition > PREVIOUS_SONG_THRESHOLD)
                        await RestartAsync();
                    else 
                        App.Messenger.Send(new SetlistPageMessage(SetListPageAction.PreviousChart));
                    break;
                case AudioControlsEventType.NextSong:
                    if (_setlistSongID == default) 
                        await RestartAsync();
                    else 
                        App.Messenger.Send(new SetlistPageMessage(SetListPageAction.NextChart));
                    break;
            }
        }

        /// <summary>
        /// Pushes a fresh status to the media controls after each loop pass, so their position does
        /// not jump ahead of the looped section.
        /// </summary>
        private void OnSectionLooped() => UpdateAudioControls(IsPlaying);

        /// <summary>
        /// When a setlist chart ends while the app is inactive, the next chart is requested and
        /// flagged to auto-play. Otherwise playback pauses, waits 100 ms, and returns to the start
        /// of the first section.
        /// </summary>
        private async void OnPlaybackCompleted()
        {
            if (_setlistSongID > 0 && !FormsApp.IsActive)
            {
                _shouldPlayAfterUpdate = true;
                App.Messenger.Send(new SetlistPageMessage(SetListPageAction.NextChart));
            }
            else
            {
                await PauseAsync();
                await Task.Delay(100);
                await SeekAsync(0, 0);
            }
        }

        /// <summary>
        /// Returns without output when no song is loaded; otherwise fills speed with 1 when playing
        /// and 0 when paused, and forwards the song's ID, artist and title.
        /// </summary>
        private void UpdateAudioControls(bool isPlaying, float? playbackSpeed = null, double? position = null, bool forceUpdate = false)
        {
            if (_songDetails == null) 
                return;
            
            playbackSpeed = playbackSpeed ?? (isPlaying ? 1 : 0);
            UpdateAudioControls(_songDetails.SongID, _songDetails.Artist, _songDetails.Title, isPlaying, playbackSpeed.Value, position, forceUpdate);
        }

        /// <summary>
        /// Positions are reported in seconds. With nothing loaded and no force, 0 is sent.
        /// Otherwise the preview offset is added to the playhead: a 15 000 ms playhead after a 60
        /// 000 ms preview start reports 75. Duration uses integer division, so 95 500 ms reports
        /// 95.
        /// </summary>
        private void UpdateAudioControls(int songID, string artist, string title, bool isPlaying, float playbackSpeed, double? position = null, bool forceUpdate = false)
        {
            if (!_hasAudioPlayed) return;

            if (!_isFileLoaded && !forceUpdate) 
                position = 0;
            else 
                position = position ?? ((double)_audioPlayer.PlayheadPosition + _previewStartMillis) / 1000;
            
            var duration = ArrangementDurationMillis / 1000;

            _audioControls.UpdateStatus(songID, artist, title, isPlaying, duration, position.Value, playbackSpeed, _albumArtworkFilePath, forceUpdate);
        }

        /// <summary>
        /// Same reporting as the path-based overload, but passes an artwork stream; UpdateAsync
        /// uses it for the placeholder image when no cached artwork file exists.
        /// </summary>
        private void UpdateAudioControls(int songID, string artist, string title, bool isPlaying, float playbackSpeed, Stream albumArtStream, double? position = null, bool forceUpdate = false)
        {
            if (!_hasAudioPlayed) return;

            if (!_isFileLoaded && !forceUpdate) 
                position = 0;
            else 
                position = position ?? ((double)_audioPlayer.PlayheadPosition + _previewStartMillis) / 1000;
            
            var duration = ArrangementDurationMillis / 1000;

            _audioControls.UpdateStatus(songID, artist, title, isPlaying, duration, position.Value, playbackSpeed, albumArtStream, forceUpdate);
        }

        /// <summary>
        /// Re-reads the global setting. Enabling restarts the timer for an already loaded file and
        /// replays the saved message. Disabling pauses the player, clears the media controls, stops
        /// the timer and turns off playing and looping.
        /// </summary>
        private async void HandleRehearsalMixPlayerToggleUpdatedMessage(RehearsalMixPlayerToggleUpdatedMessage message)
        {
            _isEnabled = FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled;

            if (_isEnabled)
            {
                // The timer is restarted only for a file that is already loaded; otherwise
                // LoadFileAsync starts it later.
                if (_isFileLoaded && !_timer.Enabled) _timer.Start();
                HandleUpdateRehearsalMixMessage(_savedUpdateRehearsalMixMessage);
            }
            else
            {
                await _audioPlayer.PauseAsync(false);
                _audioControls.Reset();
                _timer.Stop();
                IsPlaying = false;
                IsLooping = _audioPlayer.Looping = false;
            }
        }

        /// <summary>
        /// Null messages are ignored. The message is saved even while disabled so a later enable
        /// can replay it, but UpdateAsync only runs while enabled.
        /// </summary>
        private async void HandleUpdateRehearsalMixMessage(UpdateRehearsalMixMessage message)
        {
            if (message == null) return;

            // A loaded file stays valid only if the default-arrangement flag is unchanged;
            // switching between default and custom arrangements forces a reload on the next play.
            if (_savedUpdateRehearsalMixMessage != null && _isFileLoaded)
                _isFileLoaded = _savedUpdateRehearsalMixMessage.IsDefaultArrangement == message.IsDefaultArrangement;

            _savedUpdateRehearsalMixMessage = message;
            if (_isEnabled) await UpdateAsync(message);
            
            // A pending restart is applied after the update finishes: the section resets to 0,
            // looping turns off, and the player seeks to the start, resuming if it was playing.
            if (_restartWhenEnabled)
            {
                _restartWhenEnabled = false;
                _ignoreSectionUpdate = true;
                _currentSectionIndex = 0;
                IsLooping = _audioPlayer.Looping = false;
                await SeekAsync(0, 0);
            }
        }

        /// <summary>
        /// Ignored in preview mode or before sections exist. The pushed section is matched by
        /// setlist section ID first and by song section ID otherwise. The player seeks only when
        /// the index differs, and the highlight is always re-sent with forced activation.
        /// </summary>
        private async void HandleSectionPushMessage(RehearsalMixSectionPushMessage message)
        {
            if (!IsPreview && Sections != null)
            {
                var section = default(AudioSectionOption);
                if (message.SetlistSongSectionID != default)
                    section = Sections.FirstOrDefault(s => s.SetlistSongSectionID == message.SetlistSongSectionID);
                if (section == null)
                    section = Sections.FirstOrDefault(s => s.SongSectionID == message.SongSectionID);
                
                if (section != null)
                {
                    if (_isEnabled)
                    {
                        // Exclusive-or of the two flags: looping false with toggle true gives
                        // true, looping true with toggle true gives false, and without a toggle
                        // the looping flag passes through.
                        var loopSection = !message.IsLooping && message.ToggleLoopSection || message.IsLooping && !message.ToggleLoopSection;
                        IsLooping = _audioPlayer.Looping = loopSection;
                    }

                    var sectionIndex = Sections.IndexOf(section);
                    if (_currentSectionIndex != sectionIndex) 
                        await SeekAsync(sectionIndex, 0);
                    
                    UpdateCurrentSection(sectionIndex, true);
                }
            }
        }

        /// <summary>
        /// Loads or refreshes the player for the message's song. The same song only has its key
        /// updated and returns unless an error is showing. A different song pauses, fetches
        /// details, and chooses the part, mix and stem. It then rebuilds sections and parts,
        /// downloads the waveform, prepares the preview window and resumes playback if it was
        /// running.
        /// </summary>
        private async Task UpdateAsync(UpdateRehearsalMixMessage message)
        {
            try
            {
                // Any download still running for the previous stem is cancelled before the new
                // song is handled.
                _fileDownloadCancellationToken?.Cancel();

                // Store if we should be enabled and then call PauseAsync to appropriately handle messaging
                var wasPlaying = IsPlaying || _shouldPlayAfterUpdate;
                // Cleared once folded into wasPlaying, so the auto-play request applies to this
                // update only.
                _shouldPlayAfterUpdate = false;
                
                if (_songDetails != null)
                {
                    // Same song and setlist entry: only a key change is applied, and the method
                    // returns early unless an error is showing, which falls through to a full
                    // reload.
                    if (_songDetails.SongID == message.SongID && _songDetails.SetlistSongID == message.SetlistSongID)
                    {
                        if (_keyID != message.KeyID) 
                            await UpdateKeyAsync(message.KeyID);
                        if (ErrorState == RehearsalMixErrorState.None)
                            return;
                    }
                    else
                    {
                        // Pauses with showAsPlaying set to wasPlaying, so the controls can keep a
                        // playing look across the chart change.
                        if (IsPlaying) await PauseAsync(wasPlaying);
                    }
                }

                ErrorState = RehearsalMixErrorState.None;

                // Only this chart content type loads audio; any other type clears the state and
                // marks the player unavailable without an error.
                if (message.ChartType == ChartContentType.DralalioChart)
                {
                    IsBusy = true;

                    // The message duration is in seconds and is converted to milliseconds; 212.5
                    // becomes 212 500. UpdateAudioSections later replaces it with the section sum.
                    ArrangementDurationMillis = (long)(message.Duration * 1000);

                    // An empty result from the image cache makes missingImage true, and the
                    // controls get the theme placeholder stream until a real artwork path is
                    // fetched.
                    _albumArtworkFilePath = _imageCacheService.GetPathIfExists(message.ImageURL);
                    var missingImage = string.IsNullOrWhiteSpace(_albumArtworkFilePath);
                    if (missingImage)  
                        UpdateAudioControls(message.SongID, message.Artist, message.Title, wasPlaying, 0, await GetPlaceholderImageStream(), 0);
                    else
                        UpdateAudioControls(message.SongID, message.Artist, message.Title, wasPlaying, 0, 0);

                    // Looping is cleared on both the view model and the player whenever a
                    // different song loads.
                    IsLooping = _audioPlayer.Looping = false;

                    _keyID = message.KeyID;
                    _setlistSongID = message.SetlistSongID;
                    _demoSetlistSongID = message.DemoSetlistSongID;
                    // Marks the file stale so the next play or seek reloads the stem for the new
                    // song.
                    _isFileLoaded = false;
                    var audioSongID = message.SongID;
                    // If the saved message's song changes while this request is pending, the stale
                    // result is discarded by the check that follows.
                    var songDetailsResult = await _rehearsalMixService.GetSongDetailsAsync(message.SongID, message.SetlistSongID, message.DemoSetlistSongID);

                    // handle network call returning after we've switched songs
                    if (audioSongID != _savedUpdateRehearsalMixMessage.SongID) 
                        return;

                    // A successful call with no payload still counts as unavailable, and then
                    // nothing more is populated.
                    RehearsalMixUnavailable = songDetailsResult.Payload == null; 
                    if (songDetailsResult.IsSuccess)
                    {
                        if (songDetailsResult.Payload != null)
                        {
                            // Compares detail IDs before replacing them; the section lists are
                            // rebuilt only when the song differs.
                            var isSameSong = _songDetails != null && _songDetails.ID == songDetailsResult.Payload.ID;

                            _songDetails = songDetailsResult.Payload;
                            AlbumUrl = _songDetails.Album2xUrl;
                            Title = _songDetails.Title;
                            Artist = _songDetails.Artist;
                            ReferenceTrackDurationMillis = (long)_songDetails.SecondDuration * 1000;
                            IsPreview = _songDetails.IsPreview;
                            if (missingImage)
                            {
                                _albumArtworkFilePath = await _rehearsalMixService.GetAlbumArtPathAsync(_songDetails.SongID, _songDetails.AlbumUrl, null);
                            }

                            // Customizations are read from storage once and then kept in memory
                            // for later selections and mix toggles.
                            if (_rehearsalMixCustomizations == null)
                                _rehearsalMixCustomizations = await _rehearsalMixCustomizationsService.GetAsync();
                            var partID = _rehearsalMixCustomizations.LastSelectedPartID;
                            var isUpMix = _rehearsalMixCustomizations.IsUpMixLastSelected;

                            // A positive part ID in the message overrides and persists the saved
                            // part and mix; zero or less keeps the saved values.
                            if (message.PartID > 0)
                            {
                                partID = _rehearsalMixCustomizations.LastSelectedPartID = message.PartID;
                                isUpMix = _rehearsalMixCustomizations.IsUpMixLastSelected = message.IsUpMix;
                                await _rehearsalMixCustomizationsService.SaveAsync(_rehearsalMixCustomizations);
                            }

                            IsUpMix = isUpMix;

                            // The part comes from a fallback chain: the saved or requested ID if
                            // the song has it, then a mapped ID from the service if the song has
                            // that, then the first part of the first category.
                            var availableParts = _songDetails.PartCategories.SelectMany(x => x.Parts).Select(x => x.PartID).ToList();
                            int? partIDToTarget = availableParts.Contains(partID)
                                ? partID
                                : default(int?);
                            if (!partIDToTarget.HasValue && _rehearsalMixService.TryMapPartID(partID, out var mappedPartID) 
                                                         && availableParts.Contains(mappedPartID))
                                partIDToTarget = mappedPartID;
                            if (!partIDToTarget.HasValue)
                                partIDToTarget = _songDetails.PartCategories.FirstOrDefault().Parts.FirstOrDefault()?.PartID;

                            // Forces the next LoadFileAsync to call PrepareAsync with the new
                            // section list instead of only swapping the file.
                            _playerIsReady = false;
                            
                            // Repeat details for the same song keep the current arrangement and
                            // custom flag.
                            if (!isSameSong)
                            {
                                _referenceAudioSections = _songDetails.GetReferenceSections();

                                var sections = _songDetails.GetSetlistSections(message.SetlistSongSections);
                                UpdateAudioSections(sections);

                                IsCustomArrangement = !message.IsDefaultArrangement;
                            }

                            // Forces a media-control refresh when artwork was missing at the start
                            // but a path has since been found, so the placeholder is replaced.
                            var forceAudioControlsUpdate = missingImage && !string.IsNullOrWhiteSpace(_albumArtworkFilePath);
                            UpdateAudioControls(wasPlaying, 0, 0, forceAudioControlsUpdate);

                            // The first section is highlighted whenever sections exist; this also
                            // sends its activation message while enabled.
                            if (Sections?.Any() == true) 
                                UpdateCurrentSection(0);

                            // Zero is passed when no part could be chosen, which makes
                            // PopulatePartCategories fall back to SelectReferenceTrack.
                            await PopulatePartCategories(_songDetails.PartCategories, partIDToTarget ?? 0);

                            if (partIDToTarget != null)
                            {
                                // Part ID 1203 marks the reference track and forces up mix; any
                                // other part clears the reference flag.
                                if (partIDToTarget == 1203)
                                {
                                    IsReferenceTrack = true;
                                    IsUpMix = true;
                                }
                                else
                                {
                                    IsReferenceTrack = false;
                                }

                                // The stem uses the current key when one exists for the part, and
                                // any key otherwise.
                                _currentStem = GetStem(partIDToTarget.Value, _keyID);
                                
                                // The waveform is downloaded here, but the audio file itself is
                                // not loaded until playback or a seek needs it.
                                WaveformBytes = await _rehearsalMixService.DownloadBytesAsync(_currentStem.WaveformUrl);

                                // Computes preview offsets before the seek, so later playhead
                                // maths uses the new window. Playback restarts only if it was
                                // running.
                                PrepareNewSong(_currentStem, _audioSections);
                                await _audioPlayer.SeekAsync(0, 0);
                                if (wasPlaying) await PlayAsync();
                            }
                        }
                    }
                    else
                    {
                        // An unsuccessful details call clears the song and shows the offline or
                        // download-failed error depending on connectivity.
                        HandleUpdateError();
                    }
                }
                else
                {
                    // The reset is queued on the main thread, while ErrorState and
                    // RehearsalMixUnavailable are set immediately.
                    ResetState();
                    ErrorState = RehearsalMixErrorState.None;
                    RehearsalMixUnavailable = true;
                }

                // The early returns above skip this line and leave IsBusy as it was.
                IsBusy = false;
            }
            catch(Exception e)
            {
                // Any exception is logged and turned into the same error handling as a failed
                // details call.
                App.Logger().Error(e, "Updating RMix failed");
                HandleUpdateError();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing without a current stem. Otherwise it switches to the stem for the same part
        /// in the new key. A reload happens only while playing; when paused, the loaded flag
        /// becomes false, so the next play loads the new key.
        /// </summary>
        private async Task UpdateKeyAsync(int keyID)
        {
            if (_currentStem == null) return;

            _keyID = keyID;
            var stem = GetStem(_currentStem.PartID, _keyID);
            if (stem != null)
            {
                _currentStem = stem;

                _isFileLoaded = IsPlaying && await LoadFileAsync();
            }
        }

        /// <summary>
        /// Song details are cleared synchronously before ErrorState is set, so ShowErrorView sees a
        /// null song and can pick the expanded error view.
        /// </summary>
        private void HandleUpdateError()
        {
            _songDetails = null;
            ResetState();
            if (!App.Connectivity.IsConnected) ErrorState = RehearsalMixErrorState.Offline;
            else ErrorState = RehearsalMixErrorState.DownloadFailed;
        }

        /// <summary>
        /// Queued on the main thread, so the clearing runs after the caller continues; UpdateAsync
        /// and HandleUpdateError set error state before it happens.
        /// </summary>
        private void ResetState() => Device.BeginInvokeOnMainThread(() =>
        {
            _songDetails = null;
            _currentStem = null;
            AlbumUrl = string.Empty;
            Title = string.Empty;
            Artist = string.Empty;
            WaveformBytes = null;
            ReferenceTrackDurationMillis = 0;
            IsPreview = false;
            PartCategories?.Clear();
            Parts?.Clear();
        });

        /// <summary>
        /// Null or empty input keeps the existing Sections. Each option gets its width as a
        /// fraction of the arrangement, clamped to 0..1: 30 000 of 90 000 ms is about 0.333. Only
        /// the section matching the highlighted ID starts selected.
        /// </summary>
        private void PopulateSections(IEnumerable<AudioSection> sections, int highlightedSetlistSongSectionID)
        {
            if (sections == null || !sections.Any()) return;

            Sections = sections.Select(section =>
            {
                var percentage = (double)section.LengthMillis / ArrangementDurationMillis;
                percentage = percentage.Clamp(0, 1);
                return new AudioSectionOption(section, percentage) { IsSelected = section.SetlistSongSectionID == highlightedSetlistSongSectionID };
            }).AsObservableCollection();
        }

        /// <summary>
        /// Fetches the stems already on the device for the current key and builds category and part
        /// options. A part is offline-available when the stem it resolves to is in that list; a
        /// part with no stem is checked as ID 0. It then selects the category and part for
        /// selectedPartID, or falls back to the reference track.
        /// </summary>
        private async Task PopulatePartCategories(IEnumerable<PartCategory> categories, int selectedPartID)
        {
            var offlineStems = await _rehearsalMixService.GetOfflineStemIDsForSongAsync(_keyID, _songDetails.SongID, IsCustomArrangement, IsPreview);
            _offlineStems = offlineStems.ToList();
            var offlineStemIDs = _offlineStems.Select(s => s.StemID).ToArray();

            PartCategories = categories.Select(category =>
            {
                var parts = category.Parts.Select(part =>
                {
                    var stem = GetStem(part.PartID, _keyID);
                    return new PartOption(part.PartID, part.Title, offlineStemIDs.Contains(stem?.StemID ?? 0)) { IsDeviceOnline = App.Connectivity.IsConnected };
                }).AsObservableCollection();

                return new PartCategoryOption(category.CategoryID, category.Title, parts);
            }).AsObservableCollection();

            // The first category containing the wanted part is selected, and its parts become the
            // visible list.
            var lastPartCategorySelected = PartCategories.FirstOrDefault(x => x.Parts.Select(p => p.PartID).Contains(selectedPartID));
            
            if (lastPartCategorySelected != null)
            {
                lastPartCategorySelected.IsSelected = true;
                Parts = lastPartCategorySelected.Parts;
                if (Parts?.Count > 0)
                {
                    var lastPartSelected = Parts.FirstOrDefault(x => x.PartID == selectedPartID);
                    if (lastPartSelected == null)
                    {
                        // If the selected category contains no matching part option, the selection
                        // moves to the reference track instead.
                        lastPartCategorySelected.IsSelected = false;
                        SelectReferenceTrack();
                    }
                    else
                    {
                        lastPartSelected.IsSelected = true;
                    }
                }
            }
            else
            {
                SelectReferenceTrack();
            }
        }

        /// <summary>
        /// Prefers the category with ID 1203 and marks the reference track only when it is found;
        /// otherwise it selects the first category. The first part of the chosen category is
        /// selected.
        /// </summary>
        private void SelectReferenceTrack()
        {
            var referenceTrackCategory = PartCategories.FirstOrDefault(c => c.CategoryID == 1203);
            if (referenceTrackCategory == null)
                referenceTrackCategory = PartCategories.FirstOrDefault();
            else
                IsReferenceTrack = true;

            referenceTrackCategory.IsSelected = true;
            Parts = referenceTrackCategory.Parts;
            var firstPart = Parts?.FirstOrDefault();
            if (firstPart != null) firstPart.IsSelected = true;
        }

        /// <summary>
        /// Only switches which category's parts are listed; the playing stem and saved part stay
        /// unchanged until a part is picked.
        /// </summary>
        private void PartCategorySelected(PartCategoryOption selectedCategory)
        {
            foreach (var partCategory in PartCategories) 
                partCategory.IsSelected = false;

            selectedCategory.IsSelected = true;
            Parts = selectedCategory.Parts;
        }
        
        /// <summary>
        /// Ignored while another stem change is running. An unavailable part only shows the offline
        /// dialog. Otherwise the method selects the part, persists and broadcasts the choice,
        /// switches the stem, and fetches the waveform while reloading audio if playing. The
        /// finally block clears the guard on every path, including the early return.
        /// </summary>
        private async Task PartSelectedAsync(PartOption selectedPart)
        {
            if (_isSelectingStem) return;

            try
            {
                _isSelectingStem = true;

                if (!selectedPart.IsAvailable)
                {
                    await ShowOfflineDialog();
                    return;
                }

                // Selection is cleared across every category, not just the visible one, so only
                // one part stays selected overall.
                foreach (var category in PartCategories)
                {
                    foreach (var part in category.Parts)
                    {
                        part.IsSelected = false;
                    }
                }

                selectedPart.IsSelected = true;
                ErrorState = RehearsalMixErrorState.None;

                _rehearsalMixCustomizations.LastSelectedPartID = selectedPart.PartID;
                await _rehearsalMixCustomizationsService.SaveAsync(_rehearsalMixCustomizations);

                App.Messenger.Send(new RehearsalMixSettingsChangedMessage(selectedPart.PartID, _rehearsalMixCustomizations.IsUpMixLastSelected));

                var stem = GetStem(selectedPart.PartID, _keyID);

                if (stem != null)
                {
                    // Marks the file stale so a later play loads the new stem even if it is not
                    // reloaded here.
                    _isFileLoaded = false;
                    IsReferenceTrack = selectedPart.PartID == 1203;
                    IsUpMix = _rehearsalMixCustomizations.IsUpMixLastSelected;

                    // If we're offline and only have minus, keep minus
                    if (!App.Connectivity.IsConnected)
                    {
                        // Offline, the current mix must exist locally for this stem; if only (42,
                        // "minus") is stored and up mix is chosen, the mix is toggled to minus
                        // before loading.
                        var mixAvailable = _offlineStems.Contains((stem.StemID, _mixType));
                        if (!mixAvailable) await ToggleMixAsync();
                    }

                    _currentStem = stem;

                    // The waveform download and the optional reload run concurrently; the reload
                    // only happens when playback is active.
                    Func<Task> getWaveform = async () => WaveformBytes = await _rehearsalMixService.DownloadBytesAsync(stem.WaveformUrl);
                    Func<Task> loadFile = async () =>
                    {
                        if (IsPlaying) 
                            _isFileLoaded = await LoadFileAsync();
                    }; 

                    await Task.WhenAll(getWaveform(), loadFile());
                }
            }
            finally
            {
                _isSelectingStem = false;
            }
        }

        /// <summary>
        /// For previews, it sets the window and its fractions, then builds clipped section copies.
        /// With a 60 s to 90 s preview and a 200 000 ms arrangement, the fractions are 0.3 leading,
        /// 0.15 length and 0.55 trailing. Non-preview songs zero the start offsets and leave the
        /// end value untouched. Any exception becomes PlayFailed.
        /// </summary>
        private void PrepareNewSong(Stem stem, IReadOnlyList<AudioSection> sections)
        {
            try
            {
                var preparedSections = sections;
                if (IsPreview)
                {
                    _previewStartMillis = stem.PreviewStart * 1000;
                    _previewEndMillis = stem.PreviewEnd * 1000;
                    var previewDuration = _previewEndMillis - _previewStartMillis;
                    PreviewLeadingPercentage = (double)_previewStartMillis / ArrangementDurationMillis;
                    PreviewLengthPercentage = (double)previewDuration / ArrangementDurationMillis;
                    PreviewTrailingPercentage = 1 - (PreviewLeadingPercentage + PreviewLengthPercentage);

                    var previewSections = new List<AudioSection>();
                    for (int i = 0; i < sections.Count; i++)
                    {
                        var section = sections[i];
                        // A section is kept when it overlaps the window at all, including sections
                        // that only touch its edges.
                        if (section.EndMillis >= _previewStartMillis && section.StartMillis <= _previewEndMillis)
                        {
                            // The first overlapping section's index becomes the offset that maps
                            // preview indices back to full-arrangement indices.
                            if (previewSections.Count == 0) _previewStartSectionIndex = i;
                            // Times are shifted to the preview start and clamped to the window; a
                            // 50 000 to 70 000 ms section becomes 0 to 10 000 in a window starting
                            // at 60 000.
                            previewSections.Add(section.Copy(Math.Max(section.StartMillis - _previewStartMillis, 0),
                                Math.Min(section.EndMillis - _previewStartMillis, previewDuration)));
                        }
                    }

                    preparedSections = previewSections;
                    _previewSections = previewSections;
                }
                else
                {
                    _previewStartMillis = 0;
                    _previewStartSectionIndex = 0;
                }
            }
            catch (Exception e)
            {
                ErrorState = RehearsalMixErrorState.PlayFailed;
                App.Logger().Error(e, "Error preparing new song in RMix.");
            }
        }

        /// <summary>
        /// Returns false at once without song details or a stem. It then tries the local file, or
        /// downloads one when online. On success it loads or prepares the player, and it starts the
        /// timer after a load attempt. Exceptions pause the player, delete the file and set
        /// PlayFailed. A deferred seek finish runs at the end.
        /// </summary>
        private async Task<bool> LoadFileAsync()
        {
            if (_songDetails == null || _currentStem == null) return false;
            _isFileLoading = true;
            var success = false;
            var filePath = string.Empty;

            try
            {
                LoadingProgress = 0;

                // The reference track always uses the up mix, whatever the mix toggle says.
                var mixType = IsReferenceTrack ? "up" : _mixType;

                var path = string.Empty;
                var sampleRate = 0;
                (path, sampleRate) = await _rehearsalMixService.GetLocalStemFilePathAsync(
                    _currentStem.StemID, _currentStem.RehearsalMixKeyID,
                    mixType, IsCustomArrangement, IsPreview);

                // An empty local path means the file is not stored yet; offline, the load fails
                // after the dialog.
                if (string.IsNullOrEmpty(path))
                {
                    if (!App.Connectivity.IsConnected)
                    {
                        await ShowOfflineDialog();
                        return false;
                    }

                    IsDownloading = true;
                    IsBusy = false;

                    // Kept in a local variable as well as the shared property, so the check below
                    // looks at this download's source even if a newer download has replaced the
                    // shared property.
                    var cancellationTokenSource = _fileDownloadCancellationToken = new CancellationTokenSource();
                    
                    (path, sampleRate) = await _rehearsalMixService.GetStemFilePathAsync(_currentStem.StemID, _keyID,
                        _currentStem.RehearsalMixKeyID, mixType, _songDetails.SongID, _setlistSongID, _demoSetlistSongID,
                        IsCustomArrangement, cancellationTokenSource.Token, IsPreview, _fileLoadingProgress);
                    
                    // A cancelled download returns false. Like the offline return above, this
                    // exits before the loaded flag is set and before a deferred seek runs, though
                    // the finally block still clears the loading flags.
                    if (cancellationTokenSource.IsCancellationRequested) 
                    {
                        return false;
                    }
                }

                // Copied into the variable the catch block uses, so the file that was obtained can
                // be deleted if loading it throws.
                filePath = path;

                // An empty path after a download attempt counts as a download failure without an
                // exception.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    ErrorState = RehearsalMixErrorState.DownloadFailed;
                }
                else
                {
                    // The selected part is marked offline-available, and the stem is recorded
                    // under the current mix string for later offline checks.
                    var selectedPart = Parts.SingleOrDefault(p => p.IsSelected);
                    if (selectedPart != null) selectedPart.IsAvailableOffline = true;
                    _offlineStems.Add((_currentStem.StemID, _mixType));

                    // A prepared player only needs the new file; an unprepared one gets the file
                    // with the matching section list and a seek back to the current section.
                    if (_playerIsReady)
                    {
                        await _audioPlayer.LoadFileAsync(filePath, sampleRate);
                    }
                    else
                    {
                        if (!_isEnabled) return false; //can occur if the fragment container back stack has already removed the player

                        var sections = IsPreview ? _previewSections : _audioSections;

                        await _audioPlayer.PrepareAsync(filePath, sampleRate, sections);

                        // Preparing resets the player's position, so a non-zero current section is
                        // re-applied.
                        if (_currentSectionIndex != 0) 
                            await SeekAsync(_currentSectionIndex, 0);

                        _playerIsReady = true;
                    }

                    success = true;
                }

                // Starts after the try body completes, including when the path was empty and a
                // download error was set.
                if (!_timer.Enabled) _timer.Start();
            }
            catch (Exception e)
            {
                success = false;
                App.Logger().Error(new RehearsalMixFileException(e), "Error loading file in RMix");

                // Nested so that a failure while pausing is logged on its own and does not stop
                // the cleanup and error state below.
                try
                {
                    if (IsPlaying && _audioPlayer.IsPlaying) await _audioPlayer.PauseAsync(false);
                }
                catch (Exception ex)
                {
                    App.Logger().Error(new RehearsalMixFileException(ex), "Error pausing RMix player");
                }

                // filePath is still empty if the exception happened before a path was obtained.
                await _rehearsalMixService.DeleteErroredFileAsync(filePath);
                ErrorState = RehearsalMixErrorState.PlayFailed;
            }
            finally
            {
                // Runs on every path, including early returns, so progress and loading flags never
                // stay set.
                IsDownloading = false;
                LoadingProgress = 0;
                _isFileLoading = false;
            }

            _isFileLoaded = success;

            // Completes a thumb release that arrived during loading, forcing the finish even when
            // the load failed.
            if (_shouldFinishSeekingWhenFileLoads)
            {
                _shouldFinishSeekingWhenFileLoads = false;
                await FinishSeekAsync(force: true);
            }

            return success;
        }

        /// <summary>
        /// Turns off looping, highlights the first section, and seeks to its start, resuming
        /// playback if it was running.
        /// </summary>
        private Task RestartAsync()
        {
            IsLooping = _audioPlayer.Looping = false;
            UpdateCurrentSection(0);
            return SeekAsync(0, 0);
        }

        /// <summary>
        /// Resets the player and replays the saved message; the update runs asynchronously, so the
        /// media controls get a status before it finishes.
        /// </summary>
        private void Retry()
        {
            _audioPlayer.Reset();
            HandleUpdateRehearsalMixMessage(_savedUpdateRehearsalMixMessage);
            UpdateAudioControls(IsPlaying);
        }

        /// <summary>
        /// In preview mode the loop button opens the purchase flow instead. Otherwise it flips
        /// looping on the player, mirrors it, and re-sends the current section's activation with
        /// the new flag when the index is in range.
        /// </summary>
        private void ToggleLoop()
        {
            if (IsPreview)
            {
                ShowInAppPurchase();
            }
            else
            {
                _audioPlayer.Looping = !_audioPlayer.Looping;
                IsLooping = _audioPlayer.Looping;
                
                if (_currentSectionIndex >= 0 && _currentSectionIndex < Sections.Count)
                    SendActivateSectionMessage(Sections[_currentSectionIndex]);
            }
        }

        /// <summary>
        /// Not available for the reference track or during another stem change. Offline, the other
        /// mix must already be stored for the current stem. The file is marked stale and reloaded
        /// only while playing.
        /// </summary>
        private async Task TryToggleMixAsync()
        {
            if (IsReferenceTrack || _isSelectingStem) return;

            try
            {
                _isSelectingStem = true;

                // If we're offline and only have minus, do not allow updating the mix
                if (!App.Connectivity.IsConnected)
                {
                    var selectedPart = Parts.SingleOrDefault(p => p.IsSelected);
                    var isOtherMixAvailable = _offlineStems.Contains((_currentStem.StemID, IsUpMix ? "minus" : "up"));
                    if (!isOtherMixAvailable)
                    {
                        await ShowOfflineDialog();
                        return;
                    }
                }

                _isFileLoaded = false;
                await ToggleMixAsync();

                if (IsPlaying)
                    _isFileLoaded = await LoadFileAsync();
            }
            finally
            {
                _isSelectingStem = false;
            }
        }

        /// <summary>
        /// Flips the mix, persists it, and broadcasts the saved part with the new mix; it does not
        /// touch the loaded file.
        /// </summary>
        private async Task ToggleMixAsync()
        {
            IsUpMix = !IsUpMix;
            _rehearsalMixCustomizations.IsUpMixLastSelected = IsUpMix;
            await _rehearsalMixCustomizationsService.SaveAsync(_rehearsalMixCustomizations);

            App.Messenger.Send(new RehearsalMixSettingsChangedMessage(_rehearsalMixCustomizations.LastSelectedPartID, IsUpMix));
        }

        /// <summary>
        /// Leaves exactly the option at index selected and sends its activation message. An index
        /// outside Sections selects nothing and sends nothing.
        /// </summary>
        private void UpdateCurrentSection(int index, bool forceSectionActivation = false)
        {
            _currentSectionIndex = index;
            for (int i = 0; i < Sections.Count; i++)
            {
                if (i == _currentSectionIndex)
                {
                    var highlightedSection = Sections[i];
                    highlightedSection.IsSelected = true;
                    SendActivateSectionMessage(highlightedSection, forceSectionActivation);
                }
                else
                {
                    Sections[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Nothing is sent while disabled unless forced; the current looping flag is passed along
        /// with both section IDs.
        /// </summary>
        private void SendActivateSectionMessage(AudioSectionOption section, bool forceSectionActivation = false)
        {
            if (!_isEnabled && !forceSectionActivation) return;

            App.Messenger.Send(new ActivateSongSectionRequestMessage(section.SongSectionID, section.SetlistSongSectionID, IsLooping, true, true));
        }

        /// <summary>
        /// Captures the play state before seeking and resumes afterwards, updating the media
        /// controls in between.
        /// </summary>
        private async Task SeekAsync(int sectionIndex, long position)
        {
            var wasPlaying = IsPlaying;
            
            await _audioPlayer.SeekAsync(sectionIndex, position);
            UpdateAudioControls(wasPlaying);
            if (wasPlaying) await _audioPlayer.PlayAsync();
        }

        /// <summary>
        /// Requires song details to be set. It prefers an exact part and key match, then any stem
        /// for the part, and returns null when the part has no stems.
        /// </summary>
        private Stem GetStem(int partID, int keyID)
        {
            return _songDetails.Stems.FirstOrDefault(s => s.PartID == partID && s.KeyID == keyID) ??
                   _songDetails.Stems.FirstOrDefault(s => s.PartID == partID);
        }

        /// <summary>
        /// Static, so the two-second throttle is shared by every instance; calls at 0 s and 1.5 s
        /// show one dialog, and a call at 2.5 s shows it again.
        /// </summary>
        private static DateTime _dialogLastExecutionTime = DateTime.MinValue;
        
        private Task ShowOfflineDialog()
        {
            var now = DateTime.Now;
            var lastExecutionTimeDifference = now - _dialogLastExecutionTime;
            if (lastExecutionTimeDifference.TotalSeconds < 2) 
                return Task.CompletedTask;
            _dialogLastExecutionTime = now;
            
            return App.UserNotifier.ShowNotificationDialogAsync(AppResources.RehearsalMixOfflineDetailText, "res:muted.svg", 2000);
        }

        /// <summary>
        /// Caches one placeholder stream per theme and returns the cached instance on later calls.
        /// Errors are logged and produce null.
        /// </summary>
        private async Task<Stream> GetPlaceholderImageStream()
        {
            try
            {
                if (FormsApp.CurrentTheme == ApplicationTheme.Dark)
                {
                    if (_darkPlaceholderImageStream == null)
                        _darkPlaceholderImageStream = await _imageCacheService.GetEmbeddedImageAsStreamAsync("missingAlbumArtDark");
                    return _darkPlaceholderImageStream;
                }
                else
                {
                    if (_lightPlaceholderImageStream == null)
                        _lightPlaceholderImageStream = await _imageCacheService.GetEmbeddedImageAsStreamAsync("missingAlbumArtLight");
                    return _lightPlaceholderImageStream;
                }
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "Error getting embedded missing album Art");
            }

            return null;
        }

        /// <summary>
        /// Downloads only when the waveform is empty and a stem is selected; an existing waveform
        /// is left as it is.
        /// </summary>
        private async Task UpdateWaveformIfNeededAsync()
        {
            if ((WaveformBytes == null || WaveformBytes.Length == 0) && _currentStem != null)
                WaveformBytes = await _rehearsalMixService.DownloadBytesAsync(_currentStem.WaveformUrl);
        }

        /// <summary>
        /// Inserts a copy of the matching reference section with the new setlist section ID, or
        /// removes the section at the index. The player gets the change incrementally. When the
        /// current section is removed, playback seeks to the same index, or to the one before it if
        /// the last section was removed.
        /// </summary>
        private async void HandleSectionUpdateMessage(RehearsalMixSectionUpdateMessage message)
        {
            if (_audioSections == null) return;

            var currentAudioSections = _audioSections.ToList();
            if (message.WasSectionAdded)
            {
                // The copy takes the template's timing from the original sections and carries the
                // setlist section ID from the message.
                var audioSection = _referenceAudioSections.FirstOrDefault(x => x.SongSectionID == message.SongSectionID)
                    .Copy(message.SetlistSongSectionID);
                currentAudioSections.Insert(message.Index, audioSection);
            }
            else
            {
                currentAudioSections.RemoveAt(message.Index);
            }

            UpdateAudioSections(currentAudioSections);
            _audioPlayer.UpdateSections(currentAudioSections, message.Index, message.WasSectionAdded);
            if (message.Index == _currentSectionIndex && !message.WasSectionAdded)
            {
                // Index equal to the new count means the removed section was the last one; with 5
                // sections and index 4 removed, the seek goes to 3.
                if (_currentSectionIndex == _audioSections.Count)
                    await SeekAsync(_currentSectionIndex - 1, 0);
                else 
                    await SeekAsync(_currentSectionIndex, 0);

                UpdateCurrentSection(_currentSectionIndex);
            }
        }

        /// <summary>
        /// Rebuilds the sections from the message, applies the custom flag and looping, and seeks
        /// to the highlighted section. If the highlight did not move and the file is loaded, the
        /// offset within the section is kept.
        /// </summary>
        private async void HandleSectionsUpdateMessage(RehearsalMixSectionsUpdateMessage message)
        {
            if (_songDetails == null) return;

            // Needs Sections to contain _currentSectionIndex, since it is read before the new
            // sections are applied.
            var sectionChanged = message.HighlightedSetlistSongSectionID != Sections[_currentSectionIndex].SetlistSongSectionID;
            // Offset inside the current section is the playhead minus the lengths before it; with
            // sections of 30 000 and 20 000 ms, current index 1 and playhead 38 000, it is 8 000.
            var sectionPosition = !sectionChanged && _isFileLoaded ? _audioPlayer.PlayheadPosition - _audioSections.Take(_currentSectionIndex).Sum(s => s.LengthMillis) : 0;

            var audioSections = _songDetails.GetSetlistSections(message.Sections);

            UpdateAudioSections(audioSections, message.HighlightedSetlistSongSectionID);
            IsCustomArrangement = !message.IsDefaultArrangement;
            IsLooping = _audioPlayer.Looping = message.IsLooping;

            // No seek happens when the highlighted ID is not in the new list.
            var highlightedSectionIndex = audioSections.IndexOf(s => s.SetlistSongSectionID == message.HighlightedSetlistSongSectionID);
            if (highlightedSectionIndex >= 0) await SeekAsync(highlightedSectionIndex, sectionPosition);
        }

        /// <summary>
        /// Replaces the section list and section options, recomputes the arrangement length as the
        /// sum of section lengths, flips the redraw trigger, and hands the full list to the player.
        /// </summary>
        private void UpdateAudioSections(IReadOnlyList<AudioSection> audioSections, int highlightedSetlistSongSectionID = 0)
        {
            _audioSections = audioSections;
            
            PopulateSections(_audioSections, highlightedSetlistSongSectionID);
            
            ArrangementDurationMillis = _audioSections.Sum(x => x.LengthMillis);
            
            SectionUpdateTrigger = !SectionUpdateTrigger;

            _audioPlayer.UpdateSections(_audioSections);
        }

        /// <summary>
        /// Only sets a flag; the restart itself happens in the next
        /// HandleUpdateRehearsalMixMessage.
        /// </summary>
        private void HandleRestartMessage(RehearsalMixRestartMessage message) => _restartWhenEnabled = true;
        #endregion
    }
}
