using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;

namespace ChartBuilder.Core.Services
{
    [AddINotifyPropertyChangedInterface]
    public class PlaybackSyncServiceStub : IPlaybackSyncService
    {
        #region Public events

        /// <summary>
        ///     Occurs when connectivity changes.
        /// </summary>
        public event EventHandler<EventArgs> ConnectivityChanged;

        /// <summary>
        ///     Occurs when the service's syncActive status changes.
        /// </summary>
        public event EventHandler<EventArgs> IsActiveChanged;

        /// <summary>
        ///     Occurs when a setlist changes.
        /// </summary>
        public event EventHandler<EventArgs> SetlistChanged;

        #endregion
        #region Public properties

        /// <summary>
        ///     Gets the most recent status-/error-message of the last connection attempt
        /// </summary>
        public string ConnectionMessage { get; private set; }

        /// <summary>
        ///     Gets the current ConnectionState of the service which indicates the last connection attempt's status.
        /// </summary>
        public PlaybackSyncConnectionState ConnectionState { get; private set; }

        /// <summary>
        ///     Indicates whether connection with the PlaybackDevice is established and PlaybackSync can be used by the
        ///     musician
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        ///     Indicates whether connection with the PlaybackDevice is being reestablished due to connection-loss
        /// </summary>
        public bool IsTryingToReconnect { get; private set; }

        /// <summary>
        ///     Gets or Sets a device that provides sync-messages, indicates the playbackdevice we are connected to, bind to update
        ///     UI
        /// </summary>
        public PlaybackDevice ConnectedDevice { get; private set; }

        /// <summary>
        ///     Gets the current setlist-song-ID of the song being played back
        /// </summary>
        public int PlaybackSetlistSongID { get; private set; }

        /// <summary>
        ///     Gets the current setlist-ID of the setlist being played back
        /// </summary>
        public int PlaybackSetlistID { get; private set; }

        /// <summary>
        ///     Gets the current setlist-song-section-ID of the song-section being played back
        /// </summary>
        public int PlaybackSetlistSongSectionID { get; private set; }

        /// <summary>
        ///     Gets the current song-section-id of the song-section being played back
        /// </summary>
        public int PlaybackSongSectionID { get; private set; }

        /// <summary>
        ///     Gets a value indicating whether by PlaybarSync this musician is in sync with a playback-service (e.g. songbook).
        ///     True if yes and the active playback session reports sync-messages, false otherwise.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to show user dialogs.
        /// </summary>
        /// <value><c>true</c> if silence user dialogs is enabled; otherwise, <c>false</c>.</value>
        public bool SilenceUserDialogs { get; set; }

        #endregion Public properties

        #region Private Variables

        private enum SyncTestType { General, SetlistUpdate, NewSetlist }

        private Timer _syncTimer;
        private List<PlaybackDevice> _devices = new List<PlaybackDevice>();
        private List<PlaybackSyncMessage> _stubMessages;
        private int _currentPlaybackMessageIndex;
        private int _syncTimerTickCount;
        private bool _setlistUpdated;
        private SyncTestType _testType;

        #endregion Private Variables

        #region Constructor

        public PlaybackSyncServiceStub()
        {
            _testType = SyncTestType.General;

            _syncTimer = new Timer(2000)
            {
                AutoReset = true,
            };
            _syncTimer.Elapsed += SyncTimer_Elapsed;

            _stubMessages = new List<PlaybackSyncMessage>
            {
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827343, SongSectionID = 458590 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827343, SongSectionID = 458591 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827343, SongSectionID = 458593 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827343, SongSectionID = 458594 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827344, SongSectionID = 419233 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827344, SongSectionID = 419234 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827344, SongSectionID = 419235 },
                new PlaybackSyncSetlistHeartbeatMessage { SetlistID = 254592, SetlistVersion = 12, SetlistSongID = 827344, SongSectionID = 419236 }
            };

            if (_testType == SyncTestType.NewSetlist)
            {
                _stubMessages.Add(new PlaybackSyncNewSetlistMessage
                {
                    SetlistID = 88994,
                    SetlistVersion = 96
                });

                _stubMessages.Add(new PlaybackSyncSetlistHeartbeatMessage
                {
                    SetlistID = 88994,
                    SetlistVersion = 12,
                    SetlistSongID = 542658,
                    SongSectionID = 355142
                });

                _stubMessages.Add(new PlaybackSyncSetlistHeartbeatMessage
                {
                    SetlistID = 88994,
                    SetlistVersion = 12,
                    SetlistSongID = 542658,
                    SongSectionID = 355143
                });

                _stubMessages.Add(new PlaybackSyncSetlistHeartbeatMessage
                {
                    SetlistID = 88994,
                    SetlistVersion = 12,
                    SetlistSongID = 542658,
                    SongSectionID = 355144
                });

                _stubMessages.Add(new PlaybackSyncSetlistHeartbeatMessage
                {
                    SetlistID = 88994,
                    SetlistVersion = 12,
                    SetlistSongID = 542658,
                    SongSectionID = 355145
                });
            }
        }

        public Task RequestOpenSetlistWithPlaybackSyncAsync(bool autoUpdateSetlist = true)
        {
            return Task.CompletedTask;
        }

        #endregion Constructor


        #region Public Methods

        /// <summary>
        ///     Simulates connecting to the given PlaybackDevice
        /// </summary>
        /// <param name="device">The device to connect to</param>
        public async Task<LogicResultType> ConnectAsync(PlaybackDevice device = null, ReconnectStrategy reconnectStrategy = null, bool openSetlist = false)
        {
            ConnectionState = PlaybackSyncConnectionState.Connecting;
            device.ConnectionStatus = PlaybackSyncConnectionState.Connecting;

            await Task.Delay(2000);
            ConnectedDevice = device;
            device.ConnectionStatus = PlaybackSyncConnectionState.Connected;
            IsConnected = true;
            PlaybackSetlistSongID = 827344;

            ConnectionState = PlaybackSyncConnectionState.Connected;
            ConnectivityChanged?.Invoke(this, EventArgs.Empty);
            return LogicResultType.Success;
        }

        /// <summary>
        ///     Disconnects from the connected PlaybackDevice
        /// </summary>
        public void Disconnect()
        {
            if (IsActive)
                TogglePlaybackSync(false);

            if (IsConnected)
            {
                IsConnected = false;
                if (ConnectedDevice != null)
                    ConnectedDevice.ConnectionStatus = PlaybackSyncConnectionState.NotConnected;
                ConnectedDevice = null;
                ConnectionState = PlaybackSyncConnectionState.NotConnected;
                ConnectivityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Discovers and returns all available PlaybackServices
        /// </summary>
        /// <returns>A list of devices or a failure</returns>
        public async Task<PlaybackSyncDevicesResult> DiscoverPlaybackDevicesAsync()
        {
            var result = new PlaybackSyncDevicesResult();

            await Task.Delay(2_000);

            _devices = new List<PlaybackDevice>();
            _devices.Add(new PlaybackDevice { UserName = "Lakeside Band Device", SetlistName = "Sunday Morning", SetlistDate = DateTime.Now.Subtract(TimeSpan.FromDays(7)), SetlistID = 254592, SetlistVersion = 12 });
            _devices.Add(new PlaybackDevice { UserName = "Jamie Miller's Device", SetlistName = "Youth Service", SetlistDate = DateTime.Now.Subtract(TimeSpan.FromDays(14)), SetlistID = 254592, SetlistVersion = 12 });
            _devices.Add(new PlaybackDevice { UserName = "Han Solo's Device", SetlistName = "Ode to the Galactic Empire's Fall at Endor", SetlistDate = DateTime.Now.Subtract(TimeSpan.FromDays(21)), SetlistID = 254592, SetlistVersion = 12 });

            result.Payload = _devices;
            return result;
        }

        public Task<List<PlaybackDevice>> ScanForPlaybackDevicesAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Toggles syncing with a connected device. BUT DOES NOT CONNECT.
        /// </summary>
        /// <param name="syncToPlayback">True if syncing should be done</param>
        public void TogglePlaybackSync(bool syncToPlayback, bool publishUpdateMessages = false)
        {
            _syncTimerTickCount = 0;
            IsActive = syncToPlayback;
            IsActiveChanged?.Invoke(this, EventArgs.Empty);

            if (syncToPlayback)
            {
                _syncTimer.Start();
            }
            else
            {
                _setlistUpdated = false;
                _syncTimer.Stop();
                _currentPlaybackMessageIndex = 0;
                App.Messenger.Send(new HighlightSectionMessage(0));
            }
        }

        #endregion Public Methods

        #region Private methods
        private void SyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsActive)
            {
                _syncTimerTickCount++;
                var syncMessage = _stubMessages[_currentPlaybackMessageIndex];

                if (_syncTimerTickCount == 6 && _testType == SyncTestType.SetlistUpdate)
                {
                    //the setlist got updated while we where playing back
                    // this setlist-update will mess with our musician's view, so we should prevent it and let him know we are doing so

                    _setlistUpdated = true;
                    foreach (var msg in _stubMessages)
                    {
                        if (msg is PlaybackSyncSetlistHeartbeatMessage setlistHeartbeatMessage)
                            setlistHeartbeatMessage.SetlistVersion += 1;
                    }

                    ConnectedDevice.SetlistVersion += 1;

                    SetlistChanged?.Invoke(this, EventArgs.Empty);
                }

                if (!_setlistUpdated)
                {
                    if (syncMessage is PlaybackSyncSetlistHeartbeatMessage syncHeartbeatMessage)
                    {
                        if (syncHeartbeatMessage.SetlistSongID != PlaybackSetlistSongID)
                        {
                            PlaybackSetlistSongID = syncHeartbeatMessage.SetlistSongID;

                            App.Messenger.Send(new PlaybackSyncSetlistSongSelectedMessage(syncHeartbeatMessage.SetlistID, syncHeartbeatMessage.SetlistSongID, syncHeartbeatMessage.SongSectionID, syncHeartbeatMessage.SetlistSongSectionID));
                        }
                        else
                        {
                            App.Logger().Trace("SYNC: Go to new Section");

                            var scrollToMessage = new ScrollToSectionMessage(0, syncHeartbeatMessage.SetlistSongID, syncHeartbeatMessage.SongSectionID, syncHeartbeatMessage.SetlistSongSectionID)
                            {
                                FromPlaybackSync = true
                            };

                            App.Messenger.Send(scrollToMessage);
                            App.Messenger.Send(new HighlightSectionMessage(syncHeartbeatMessage.SetlistSongSectionID));
                        }
                    }
                    else if (syncMessage is PlaybackSyncNewSetlistMessage syncNewSetlistMessage)
                    {
                        App.Logger().Trace("SYNC: Go to new Setlist");

                        ConnectedDevice.SetlistID = syncNewSetlistMessage.SetlistID;
                        ConnectedDevice.SetlistVersion = syncNewSetlistMessage.SetlistVersion;

                        SetlistChanged?.Invoke(this, EventArgs.Empty);

                        App.Messenger.Send(new SetlistOpenRequestMessage(syncNewSetlistMessage.SetlistID, syncNewSetlistMessage.SetlistVersion, syncWithPlayback: true));
                    }

                    if (_currentPlaybackMessageIndex == _stubMessages.Count - 1 && _testType == SyncTestType.NewSetlist)
                    {
                        App.Logger().Trace("SYNC: Cancel listening - end of messages reached");

                        TogglePlaybackSync(false);
                    }
                }

                _currentPlaybackMessageIndex = _currentPlaybackMessageIndex == _stubMessages.Count - 1 ? 0 : _currentPlaybackMessageIndex + 1;
            }
        }

        #endregion Private methods
    }
}
