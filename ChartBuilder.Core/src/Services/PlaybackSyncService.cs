using System;
using System.ComponentModel;
using System.Net.WebSockets;
using System.Threading.Tasks;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using PropertyChanged;
using Timer = System.Timers.Timer;
using System.Collections.Generic;

namespace ChartBuilder.Core.Services
{
    public class PlaybackSyncService : IPlaybackSyncService, INotifyPropertyChanged
    {
        private const string WEBSOCKET_SUB_PROTOCOL = "ps-protocol";
        public const string IP_ADDRESS_WITH_PORT_REGEX = @"(\d+(?(?!:)\.)){4}:\d+";
        public const string IP_ADDRESS_REGEX = @"(\b25[0-5]|\b2[0-4][0-9]|\b[01]?[0-9][0-9]?)(\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)){3}";
        public const int DEFAULT_PLAYBACK_SYNC_PORT = 80;
        private const int HEARTBEAT_TIMEOUT_SECONDS = 5;
             
        private readonly IWebSocketManager _webSocketManager;
        private readonly IPlaybackSyncAPI _api;
        private readonly ISetlistService _setlistService;
        private string _playbackDeviceIpAddress;
        private int _playbackDevicePortNumber = DEFAULT_PLAYBACK_SYNC_PORT;

        private ReconnectStrategy _reconnectStrategy;
        private bool _reconnectIfConnectionLost;
        private bool _activateSyncIfConnectionRestored;
        private bool _isConnecting;

        private Timer _reconnectTimer;
        private Timer _reconnectTimeoutTimer;
        private Timer _heartbeatCheckTimer;
        private DateTime _lastHeartbeatTimeStamp;
        
        private PlaybackDevice _lastConnectedDevice;
        private bool _autoOpenSetlistActive;
        private bool _disconnecting;
        private bool _disconnectedWhileActive;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgs> ConnectivityChanged;
        public event EventHandler<EventArgs> IsActiveChanged;
        public event EventHandler<EventArgs> SetlistChanged;

        public PlaybackSyncService(IWebSocketManager webSocketManager, IPlaybackSyncAPI api, ISetlistService setlistService)
        {
            _webSocketManager = webSocketManager;
            _api = api;
            _setlistService = setlistService;

            _webSocketManager.MessageReceived += WebSocketManager_MessageReceived;
            _webSocketManager.StateChanged += WebSocketManager_StateChanged;

            ConnectionMessage = AppResources.PlaybackSyncMessageNotConnected;

            App.Messenger.Register<LoggedOutMessage>(this, OnAppLoggedOut);
            App.Messenger.Register<LoggedInMessage>(this, OnAppLoggedIn);
        }

        public PlaybackSyncConnectionState ConnectionState => ResolveConnectionState();

        public bool IsConnected => ConnectionState == PlaybackSyncConnectionState.Connected;

        public bool SilenceUserDialogs { get; set; }

        public bool IsActive { get; private set; }

        [AlsoNotifyFor(nameof(ConnectionState), nameof(IsConnected))]
        public bool IsTryingToReconnect { get; private set; }

        public string ConnectionMessage { get; set; }
        
        public PlaybackDevice ConnectedDevice { get; private set; }

        public int PlaybackSetlistSongID { get; private set; }
        
        public int PlaybackSetlistSongSectionID { get; private set; }

        public int PlaybackSongSectionID { get; private set; }
        
        public int PlaybackSetlistID { get; private set; }

        public async Task<LogicResultType> ConnectAsync(PlaybackDevice device = null, ReconnectStrategy reconnectStrategy = null, bool openSetlist = false)
        {
            var connectResult = LogicResultType.Failed;

            _isConnecting = true;
            _disconnecting = false;

            // save the reconnect strategy the first time a connection is made
            if (_reconnectStrategy == null && reconnectStrategy != null)
            {
                _reconnectStrategy = reconnectStrategy;
            }

            ConnectionMessage = AppResources.PlaybackSyncMessageConnecting;

            // this this case, it is important to connect to the last connected ip address if
            // a valid reference is already available as the underlying websocket manager uses it
            // to determine whether or not a reconnect is required.
            if (device == null && _lastConnectedDevice != null)
            {
                device = _lastConnectedDevice;
            }

            // update the current device reference
            if (device != null)
            {
                ConnectedDevice = device;
                device.ConnectionStatus = PlaybackSyncConnectionState.NotConnected;
            }

            var ipAddress = device?.IpAddress;
            var portNumber = device?.Port ?? DEFAULT_PLAYBACK_SYNC_PORT;

            if (string.IsNullOrEmpty(ipAddress) && !string.IsNullOrEmpty(_playbackDeviceIpAddress))
            {
                App.Logger().Trace("Connecting to existing playback device");
                ipAddress = _playbackDeviceIpAddress;
                portNumber = _playbackDevicePortNumber;
            }

            // an address may name its port ("192.168.1.5:8080")
            if (ipAddress != null && System.Text.RegularExpressions.Regex.IsMatch(ipAddress, IP_ADDRESS_WITH_PORT_REGEX))
            {
                portNumber = int.Parse(ipAddress.Substring(ipAddress.LastIndexOf(':') + 1));
                ipAddress = ipAddress.Substring(0, ipAddress.LastIndexOf(':'));
            }

            try
            {
                if (!string.IsNullOrEmpty(ipAddress)) 
                {
                    App.Logger().Trace($"Connecting to playback device {ipAddress}:{portNumber} (re-connecting: {IsTryingToReconnect})");

                    var subProtocols = new List<string>()
                    {
                        { WEBSOCKET_SUB_PROTOCOL }
                    };

                    var wsConnectResult = await _webSocketManager.ConnectAsync(ipAddress, portNumber, subProtocols);

                    connectResult = wsConnectResult == WebSocketConnectionResult.Success ? LogicResultType.Success : LogicResultType.Failed;

                    if (wsConnectResult == WebSocketConnectionResult.PermissionDenied)
                    {
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.NetworkAccessDetailText, 
                            AppResources.NetworkAccessTitleText, AppResources.OKText, "");
                    }

                    // Save off the address of the last successful connection to act as reference for reconnect attempts
                    if (!IsTryingToReconnect)
                    {
                        _playbackDeviceIpAddress = connectResult == LogicResultType.Success ? ipAddress : null;
                        _playbackDevicePortNumber = connectResult == LogicResultType.Success ? portNumber : DEFAULT_PLAYBACK_SYNC_PORT;
                    }

                    App.Logger().Trace($"playback device connection result: {connectResult}");

                    // Update connection messaging
                    var message = connectResult == LogicResultType.Success ?
                        AppResources.PlaybackSyncMessageConnected : AppResources.PlaybackSyncMessageNotConnected;

                    if (connectResult == LogicResultType.Failed && IsTryingToReconnect)
                    {
                        message = AppResources.PlaybackSyncMessageConnecting;
                    }

                    if (connectResult == LogicResultType.Success)
                    {
                        _autoOpenSetlistActive = openSetlist;

                        StartHeartbeatCheckTimer();
                        
                        // if currently reconnecting, then update the connection status
                        // and turn isActive back on (if it was on before)
                        if (IsTryingToReconnect)
                        {
                            if (_activateSyncIfConnectionRestored)
                            {
                                TogglePlaybackSync(true);
                            }

                            DisposeReconnectionTimers();
                            UpdateServiceConnectionStatus();
                            App.Analytics.TrackEvent(ChartBuilderEvents.PLAYBACK_SYNC_RECONNECTED);
                        }

                        App.Analytics.TrackEvent(ChartBuilderEvents.PLAYBACK_SYNC_CONNECTED);
                    }

                    ConnectionMessage = message;

                    // cache some values to simplify auto-reconnect logic
                    if (!IsTryingToReconnect)
                    {
                        _reconnectIfConnectionLost = _reconnectStrategy != null && connectResult == LogicResultType.Success;
                    }

                }
                else
                {
                    App.Logger().Warn("unable to automatically connect to a playback device");
                    ConnectionMessage = AppResources.PlaybackSyncMessageNotConnected;
                }
            }
            catch (Exception e)
            {
                connectResult = LogicResultType.Failed;
                ConnectionMessage = AppResources.PlaybackSyncMessageNotConnected;

                App.Logger().Error(e, $"Failed to connect to {device?.IpAddress}[{device?.Port}]");
            }
            finally
            {
                _isConnecting = false;
            }
            
            return connectResult;
        }

        /// <summary>
        /// Code supporting enabling/disabling SetlistSong or SongSection changes from the playback device
        /// </summary>
        /// <param name="syncToPlayback"></param>
        /// <param name="publishUpdateMessages"></param>
        public void TogglePlaybackSync(bool syncToPlayback, bool publishUpdateMessages = false)
        {
            App.Logger().Trace($"Activate Playback Sync: {syncToPlayback}");

            if (syncToPlayback != IsActive)
            {
                IsActive = syncToPlayback;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }

            if (!syncToPlayback)
            {
                // unsubscribe from recurring/repeating messages and clear current
                // highlighted section display
                App.Messenger.Send<HighlightSectionMessage>(new HighlightSectionMessage(0));

                // we need to cancel the reconnection attempts if the sync is disabled while the
                // if reconnection is in progress
                if (IsTryingToReconnect)
                {
                    DisposeReconnectionTimers();
                    UpdateServiceConnectionStatus();
                }

                return;
            }

            if (publishUpdateMessages)
            {
                var setlistSongID = PlaybackSetlistSongID;
                var songSectionID = PlaybackSongSectionID;
                var setlistSongSectionID = PlaybackSetlistSongSectionID;

                PublishNewSetlistSongMessage(PlaybackSetlistID, setlistSongID, songSectionID, setlistSongSectionID);
                PublishNewSectionMessages(setlistSongID, songSectionID, setlistSongSectionID);
            }
        }
        
        public void Disconnect()
        {
            DisconnectFromPlayback();
        }

        public async Task<PlaybackSyncDevicesResult> DiscoverPlaybackDevicesAsync()
        {
            var logicResult = new PlaybackSyncDevicesResult();
            var apiResult = await _api.DiscoverPlaybackDevicesAsync();

            if (apiResult.Type == ApiResultType.Authenticated)
            {
                foreach (var syncApp in apiResult.SyncApps)
                {
                    var device = new PlaybackDevice
                    {
                        UserName = syncApp.UserName,
                        IpAddress = syncApp.Ip,
                        Port = DEFAULT_PLAYBACK_SYNC_PORT,
                        SetlistID = syncApp.SetlistID,
                        SetlistDemoID = syncApp.SetlistDemoID,
                        SetlistName = syncApp.SetlistName,
                        SetlistDate = syncApp.SetlistDate.ToLocalTime(),
                        SetlistVersion = syncApp.SetlistVersion,
                        PlaybackHostDevice = syncApp.PlaybackHostDevice
                    };

                    logicResult.Payload.Add(device);
                }
            }
            else
            {
                logicResult.Fail("failed to get playback sync devices");
            }

            return logicResult;
        }

        public async Task RequestOpenSetlistWithPlaybackSyncAsync(bool autoUpdateSetlist = true)
        {
            try 
            {
                if (!IsConnected || ConnectedDevice == null || _autoOpenSetlistActive)
                {
                    return;
                }

                if (ConnectedDevice.SetlistDemoID > 0)
                {
                    OpenSetlist(true);
                    return;
                }

                var setlistResult = await _setlistService.GetSetlistAsync(ConnectedDevice.SetlistID, 
                    false, autoUpdateSetlist, ConnectedDevice.SetlistVersion);

                // if the setlist is no longer available for the user (deleted, revoked, etc.), we need to disconnect
                // and tell the user to contact the band admin
                if (setlistResult == null ||
                    setlistResult.SetlistNotFound || 
                    !setlistResult.IsSuccess)
                {
                    // Disconnect and warn user that setlist is no longer available to this user
                    if (IsConnected)
                    {
                        Disconnect();
                    }

                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.SetlistNotAvailableNotAdminText, 
                        AppResources.SetlistNotFoundText, "OK");
                    return;
                }

                // if the playback device version is older than the latest version on the server, prompt the band admin for an update
                if (setlistResult.Payload?.Version > ConnectedDevice.SetlistVersion)
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.PlaybackSetlistOutdatedText, 
                        AppResources.UpdateSetlistText, AppResources.OKText);
                    Disconnect();
                    return;
                }

                // if the app version is outdated vs. the playback device version and this user does not have
                // connectivity with which to update, show an appropriate message.  otherwise, this setlist open
                // should be successful as we will have just updated it ourselves
                if (setlistResult.Payload?.Version < ConnectedDevice.SetlistVersion &&
                    !await App.Connectivity.HasInternetConnectionAsync())
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ChartBuilderSetlistOutdatedText, 
                        AppResources.UpdateSetlistText, AppResources.OKText);
                    Disconnect();
                    return;
                }

                OpenSetlist(false);
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "Failed to open setlist with playback sync");
            }
        }

        private PlaybackSyncConnectionState ResolveConnectionState()
        {
            var state = PlaybackSyncConnectionState.NotConnected;
            
            switch (_webSocketManager.State)
            {
                case WebSocketState.Connecting:
                {
                    state = PlaybackSyncConnectionState.Connecting;
                    break;
                }
                case WebSocketState.Open:
                {
                    state = PlaybackSyncConnectionState.Connected;
                    break;
                }
            }

            // things we are trying to reconnect, then we are still connecting...
            if (IsTryingToReconnect)
            {
                state = PlaybackSyncConnectionState.Connecting;
            }

            return state;
        }

        private void WebSocketManager_MessageReceived(object sender, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            try
            {
                var jsonObject = JsonConvert.DeserializeObject<PlaybackSyncMessage>(message);
                switch (jsonObject.MessageType)
                {
                    case "heartbeat":
                    {
                        var playbackMessage = JsonConvert.DeserializeObject<PlaybackSyncSetlistHeartbeatMessage>(message);
                        HandleHeartbeatSyncMessage(playbackMessage);
                        break;
                    }
                    case "nextSection":
                    {
                        var playbackMessage = JsonConvert.DeserializeObject<PlaybackSyncNextSectionMessage>(message);
                        HandleNextSectionSyncMessage(playbackMessage);
                        App.Logger().Trace("Playback Sync Next Section Message Received: " + message);
                        break;
                    }
                    case "newSetlist":
                    {
                        var playbackMessage = JsonConvert.DeserializeObject<PlaybackSyncNewSetlistMessage>(message);
                        HandleNewSetlistSyncMessage(playbackMessage);
                        App.Logger().Trace("Playback Sync New Setlist Message Received: " + message);
                        break;
                    }
                }

                // force enable sync if there as a disconnect while sync enabled
                if (!IsActive && _disconnectedWhileActive)
                {
                    TogglePlaybackSync(true);
                    _disconnectedWhileActive = false;
                }
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "Failed to interpret playback sync message " + message);
            }
        }

        private void HandleNextSectionSyncMessage(PlaybackSyncNextSectionMessage playbackMessage)
        {
            if (ConnectedDevice == null || !IsActive)
            {
                return;
            }
            
            PublishNewSectionMessages(playbackMessage.SetlistSongID, playbackMessage.SongSectionID, playbackMessage.SetlistSongSectionID);
        }

        /// <summary>
        /// Publishing new ScrollToSectionMessage and HighlightSectionMessage events
        /// </summary>
        /// <param name="setlistSongID"></param>
        /// <param name="sectionID"></param>
        /// <param name="setlistSongSectionID"></param>
        private void PublishNewSectionMessages(int setlistSongID, int sectionID, int setlistSongSectionID)
        {
            var newSectionMessage = new ScrollToSectionMessage(0, setlistSongID, sectionID, setlistSongSectionID)
            {
                FromPlaybackSync = true
            };
            App.Messenger.Send(newSectionMessage);
            
            var highlightMessage = new HighlightSectionMessage(setlistSongSectionID > 0 ? setlistSongSectionID : sectionID);
            App.Messenger.Send(highlightMessage);
        }
        
        private async void HandleHeartbeatSyncMessage(PlaybackSyncSetlistHeartbeatMessage playbackMessage)
        {
            _lastHeartbeatTimeStamp = DateTime.Now;

            PlaybackSetlistSongSectionID = playbackMessage.SetlistSongSectionID;
            PlaybackSongSectionID = playbackMessage.SongSectionID;

            var songChanged = PlaybackSetlistSongID != playbackMessage.SetlistSongID;
            PlaybackSetlistSongID = playbackMessage.SetlistSongID;
            PlaybackSetlistID = playbackMessage.SetlistID;

            if (ConnectedDevice == null)
            {
                return;
            }

            if (playbackMessage.SetlistVersion != ConnectedDevice.SetlistVersion 
                || playbackMessage.SetlistID != ConnectedDevice.SetlistID)
            {
                // setlist id changed...
                ConnectedDevice.SetlistID = PlaybackSetlistID;
                ConnectedDevice.SetlistVersion = playbackMessage.SetlistVersion;
                ConnectedDevice.SetlistDemoID = playbackMessage.IsDemo ? PlaybackSetlistID : 0;

                App.Logger().Trace("SYNC: The Setlist has changed!");
                SetlistChanged?.Invoke(this, EventArgs.Empty);
            }

            if (_autoOpenSetlistActive)
            {
                App.Logger().Trace("SYNC: First message receieved from auto-open setlist request - send open setlist message.");

                _autoOpenSetlistActive = false;
                await RequestOpenSetlistWithPlaybackSyncAsync();
            }

            // if we are not supposed to sync to the playback device, return now
            if (ConnectedDevice == null || !IsActive || ConnectedDevice.SetlistID != playbackMessage.SetlistID)
            {
                return;
            }
            
            // if the heartbeat part reports a change in the song: Publish an artist.setlistsongid.selected message (with the new setlistSongID)
            if (songChanged)
            {
                App.Logger().Trace("SYNC: The Setlist Song has changed!");
                PublishNewSetlistSongMessage(playbackMessage.SetlistID, playbackMessage.SetlistSongID, playbackMessage.SongSectionID, playbackMessage.SetlistSongSectionID);
                PublishNewSectionMessages(playbackMessage.SetlistSongID, playbackMessage.SongSectionID, playbackMessage.SetlistSongSectionID);
            }
        }

        private void PublishNewSetlistSongMessage(int setlistID, int setlistSongID, int songSectionID, int setlistSongSectionID)
        {
            App.Messenger.Send(new PlaybackSyncSetlistSongSelectedMessage(setlistID, setlistSongID, songSectionID, setlistSongSectionID));
        }
        
        private void HandleNewSetlistSyncMessage(PlaybackSyncNewSetlistMessage playbackMessage)
        {
            if (ConnectedDevice == null)
            {
                return;
            }

            if (ConnectedDevice.SetlistID != playbackMessage.SetlistID)
            {
                App.Logger().Trace("SYNC: The Setlist has changed!");
                
                ConnectedDevice.SetlistID = playbackMessage.SetlistID;
                ConnectedDevice.SetlistVersion = playbackMessage.SetlistVersion;
                SetlistChanged?.Invoke(this, EventArgs.Empty);

                if (IsActive)
                {
                    App.Messenger.Send(new SetlistOpenRequestMessage(playbackMessage.SetlistID, playbackMessage.SetlistVersion, null, 0, true, false, playbackMessage.IsDemo, true));
                }
            }
        }

        private void DisconnectFromPlayback()
        {
            // disconnect may be called a few times per disconnect event, so make sure we are only running though this
            // once per playback sync disconnect (successful or not).  this is to avoid event handler building logic.
            if (_disconnecting)
            {
                return;
            }

            _disconnecting = true;

            // if playback sync is active when disconnect happens, reconnect with sync enabled
            // will be handled in WebSocketManager_StateChanged handler
            _disconnectedWhileActive = IsActive;
            
            // turn off sync off playback device, timers and connections
            TogglePlaybackSync(false);
            _reconnectIfConnectionLost = false;
            _activateSyncIfConnectionRestored = false;
            _reconnectStrategy = null;
            DisposeReconnectionTimers();
            DisposeHeartbeatCheckTimer();

            _lastConnectedDevice = ConnectedDevice;
            ConnectedDevice = null;
                
            _webSocketManager.Disconnect();

            ConnectionMessage = AppResources.PlaybackSyncMessageNotConnected;
        }

        private void UpdateServiceConnectionStatus()
        {
            if (ConnectedDevice != null)
            {
                ConnectedDevice.ConnectionStatus = ConnectionState;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionState)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            ConnectivityChanged?.Invoke(this, EventArgs.Empty);
        }

        private async void WebSocketManager_StateChanged(object sender, WebSocketState state)
        {
            App.Logger().Trace($"PLAYBACK_SYNC connection changed:{state} IsActive:{IsActive} " +
                $"IsConnected:{IsConnected} _reconnectIfConnectionLost:{_reconnectIfConnectionLost}");

            // if we were connected while open and abnormally lost the connection, try to re-connect if
            // a reconnection strategy was associated with the original sync connection
            if (!IsConnected && state == WebSocketState.Aborted)
            {
                _activateSyncIfConnectionRestored = IsActive && _reconnectIfConnectionLost;
                TogglePlaybackSync(false);

                // if we lose the connection, start re-connection attempts
                if (_reconnectIfConnectionLost)
                {
                    TryReconnect();
                }
                else
                {
                    DisconnectFromPlayback();
                }
            }

            // if we attempted to connect from the connect dialog, but the websocket connection closed
            // immediately, show a message to the user indicating that the connection failed
            if (state == WebSocketState.Closed && _isConnecting && !IsTryingToReconnect && !SilenceUserDialogs)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.PlaybackSyncConnectionFailedMessageText, 
                    AppResources.PlaybackSyncConnectionFailedTitleText, "OK");
            }

            // publish states for connectivity - any persistence required is handled in the connectivity handler
            // at this time, we need the connection status to be be updated as best as possible while the 
            // playback device sync is disabled
            UpdateServiceConnectionStatus();
        }

        private void TryReconnect()
        {
            lock(_timerSyncLock)
            {
                // only start the re-connect timers if the first reconnection attempt is not already in progress
                if (_reconnectStrategy != null && !IsTryingToReconnect)
                {
                    App.Logger().Trace($"Lost Sync Connection: Trigger timers to try and auto-reconnect");
                    ConnectionMessage = AppResources.PlaybackSyncMessageConnecting;

                    // at the end of the reconnection period, stop any reconnection attempts
                    // and disconnect, we will need to setup sync again next time the band
                    // reconnects
                    _reconnectTimeoutTimer = new Timer(_reconnectStrategy.MaxReconnectionTime.TotalMilliseconds);
                    _reconnectTimeoutTimer.Elapsed += ReconnectTimeoutTimer_Elapsed;
                    _reconnectTimeoutTimer.Enabled = true;

                    _reconnectTimer = new Timer(_reconnectStrategy.ReconnectionInterval.TotalMilliseconds);
                    _reconnectTimer.Elapsed += ReconnectTimer_Elapsed;
                    _reconnectTimer.Enabled = true;

                    IsTryingToReconnect = true;
                }
            }
        }

        private void ReconnectTimeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            App.Logger().Trace("Stop trying to reconnect to playback");
            App.Analytics.TrackEvent(ChartBuilderEvents.PLAYBACK_SYNC_RECONNECT_TIMED_OUT);
            DisconnectFromPlayback();
        }

        private void DisposeReconnectionTimers()
        {
            lock (_timerSyncLock)
            {
                if(_reconnectTimer != null)
                {
                    _reconnectTimer.Enabled = false;
                    _reconnectTimer = null;
                }

                if(_reconnectTimeoutTimer != null)
                {
                    _reconnectTimeoutTimer.Enabled = false;
                    _reconnectTimeoutTimer = null;
                }

                IsTryingToReconnect = false;
            }
        }

        private async void ReconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_reconnectIfConnectionLost && !IsConnected)
            {
                lock (_timerSyncLock)
                {
                    if (_isConnecting)
                    {
                        return;
                    }

                    _isConnecting = true;
                }

                App.Logger().Trace("Trying to reconnect to playback...");
                await ConnectAsync();
            }
        }

        private void StartHeartbeatCheckTimer()
        {
            DisposeHeartbeatCheckTimer();
            _heartbeatCheckTimer = new Timer(TimeSpan.FromSeconds(HEARTBEAT_TIMEOUT_SECONDS).TotalMilliseconds);
            _heartbeatCheckTimer.Elapsed += HeartbeatCheckTimer_Elapsed;
            _lastHeartbeatTimeStamp = DateTime.MinValue;
            _heartbeatCheckTimer.Start();
        }

        private void HeartbeatCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // skip until the first heartbeat has been received
            if (_lastHeartbeatTimeStamp == DateTime.MinValue)
            {
                return;
            }

            // drop the websocket connection if no heartbeat arrived within the timeout
            if ((DateTime.Now.Subtract(_lastHeartbeatTimeStamp)).TotalSeconds > HEARTBEAT_TIMEOUT_SECONDS && IsConnected)
            {
                ChartBuilderEvents.TrackPlaybackSyncDisconnected(
                    $"Heartbeat timed out. Network Access: {App.Connectivity.NetworkAccess}");
                _webSocketManager.Disconnect();
            }
        }

        private void DisposeHeartbeatCheckTimer()
        {
            if (_heartbeatCheckTimer == null)
            {
                return;
            }

            _heartbeatCheckTimer.Stop();
            _heartbeatCheckTimer.Elapsed -= HeartbeatCheckTimer_Elapsed;
            _heartbeatCheckTimer = null;
        }

        private static object _timerSyncLock = new object();

        private void OnAppLoggedOut(LoggedOutMessage message)
        {
            Disconnect();
        }

        private void OnAppLoggedIn(LoggedInMessage message)
        {
            Disconnect();
        }

        private void OpenSetlist(bool isDemoSetlist)
        {
            // Using the current set-up, telling the app to open the setlist is almost the same as auto-opening a setlist based on a device broadcast.
            // We just need to flag the isPlaybackSync param so the platform can ban the context menu and prevent disconnect on set bounce since this goes
            // through on start.  To get going, let's round out the other parameters as per the normal open setlist message.
            var openSetlistMessage = new SetlistOpenRequestMessage(ConnectedDevice.SetlistID, ConnectedDevice.SetlistVersion, ConnectedDevice.SetlistName, PlaybackSetlistSongID, true, false, isDemoSetlist, true);
            App.Messenger.Send(openSetlistMessage);
        }
    }
}
