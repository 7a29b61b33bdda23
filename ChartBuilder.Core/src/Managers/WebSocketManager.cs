using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Managers
{
    public class WebSocketManager : IWebSocketManager, INotifyPropertyChanged
    {
        public event EventHandler<string> MessageReceived;
        public event EventHandler<WebSocketState> StateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private ClientWebSocket _client;
        private static bool _connecting = false; // Static to prevent parallel connections across multiple instances
        private WebSocketState _lastKnownState;
        private CancellationTokenSource _socketMessagesToken;
        private CancellationTokenSource _connectionToken;
        private readonly INetworkAccessPermissionsService _permissionsService;
        private System.Timers.Timer _connectionTimeoutTimer; // I did this because the token.CancelAfter was not firing for our use case
        private const int CONNECTION_TIMEOUT_SECONDS = 5;
        private const string URL_FORMAT = "ws://{0}:{1}"; // IpAddress : Port

        public WebSocketManager(INetworkAccessPermissionsService permissionsService)
        {
            _permissionsService = permissionsService;
        }

        WebSocketState _state;
        public WebSocketState State
        {
            get
            {
                return _state;
            }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                return _client?.State == WebSocketState.Open;
            }
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "Disconnecting from websocket connection", _socketMessagesToken.Token);
            }

            if (_socketMessagesToken != null)
            {
                _socketMessagesToken.Cancel();
            }

            if(_connectionToken != null)
            {
                _connectionToken.Cancel();
            }

            OnStateChanged(_client?.State ?? WebSocketState.None);

            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        public async Task<WebSocketConnectionResult> ConnectAsync(string ipAddress, int serverPort, List<string> subProtocols = null)
        {
            WebSocketConnectionResult result = WebSocketConnectionResult.Failed;

            // If we are in the middle of connecting, allow the connection to fail, and then we will try again.
            if (_connecting && _connectionToken != null)
            {
                App.Logger(this).Trace("Cancelling existing connection request");
                _connectionToken.Cancel();
            }

            if (_connecting || State == WebSocketState.Open)
            {
                result = _connecting ? WebSocketConnectionResult.AlreadyConnecting : WebSocketConnectionResult.AlreadyOpen;
                App.Logger(this).Warn("Trying to connect to websocket " + ipAddress + ", but connecting[" + _connecting + "] or websocket client is Open. CurrentState[" + State.ToString() + "]");
                return result;
            }

            // Don't connect if we don't have network access
            if (App.Connectivity.NetworkAccess == NetworkAccess.None || App.Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                App.Logger(this).Warn("Not connecting due to network access: " + App.Connectivity.NetworkAccess);
                return result;
            }

            if (!await _permissionsService.CheckAsync())
            {
                App.Logger(this).Warn("App does not have permission to make a connection");
                result = WebSocketConnectionResult.PermissionDenied;
                return result;
            }

            if (_connecting || State == WebSocketState.Open)
            {
                result = _connecting ? WebSocketConnectionResult.AlreadyConnecting : WebSocketConnectionResult.AlreadyOpen;
                App.Logger(this).Warn("Trying to connect to websocket " + ipAddress + ", but connecting[" + _connecting + "] or websocket client is Open. CurrentState[" + State.ToString() + "]");
                return result;
            }

            try
            {
                _connecting = true;

                var urlString = string.Format(URL_FORMAT, ipAddress, serverPort);

                if (_client != null)
                {
                    Disconnect();
                }

                _client = new ClientWebSocket();
                if (subProtocols != null)
                {
                    foreach (var protocol in subProtocols)
                    {
                        _client.Options.AddSubProtocol(protocol);
                    }
                }

                _socketMessagesToken = new CancellationTokenSource();
                _connectionToken = new CancellationTokenSource();

                // Notify the state changed while we are connecting
                OnStateChanged(WebSocketState.Connecting);

                // Give a certain amount of time for the connection to succeed
                var uri = new Uri(urlString);

                StartConnectionTimeoutTimer();

                await _client.ConnectAsync(uri, _connectionToken.Token);

                DisposeConnectionTimeoutTimer();

                OnStateChanged(_client.State);

                if (IsConnected)
                {
                    // Start listening to messages from the server
                    var _ = Task.Factory.StartNew(async () => await MessageListenerAsync(_socketMessagesToken.Token), _socketMessagesToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }

                result = _client.State == WebSocketState.Open ? WebSocketConnectionResult.Success : WebSocketConnectionResult.Failed;
            }
            catch (WebSocketException webSocketException)
            {
                App.Logger(this).Error(webSocketException, "HANDLE_EXCEPTION: Could not connect to web socket server " + ipAddress + ":" + serverPort);
                OnStateChanged(_client?.State ?? WebSocketState.None);
            }
            catch (Exception ex)
            {
                App.Logger(this).Error(ex, "HANDLE_EXCEPTION: General Error: Could not connect to web socket server " + ipAddress + ":" + serverPort);
                OnStateChanged(_client?.State ?? WebSocketState.None);
            }
            finally
            {
                DisposeConnectionTimeoutTimer();
                _connecting = false;
            }

            return result;
        }

        private void StartConnectionTimeoutTimer()
        {
            if (_connectionTimeoutTimer == null)
            {
                _connectionTimeoutTimer = new System.Timers.Timer(TimeSpan.FromSeconds(CONNECTION_TIMEOUT_SECONDS).TotalMilliseconds);
                _connectionTimeoutTimer.Elapsed += ConnectionTimeout_Elapsed;
            }

            _connectionTimeoutTimer.Start();
        }

        private void DisposeConnectionTimeoutTimer()
        {
            if (_connectionTimeoutTimer != null)
            {
                _connectionTimeoutTimer.Enabled = false;
            }
        }

        private void ConnectionTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            App.Logger(this).Trace("Websocket Connection timeout!");
            _connectionTimeoutTimer?.Stop();
            _connectionToken?.Cancel();
        }

        /// <summary>
        /// Listens for messages from the websocket server.
        /// This task loops continuously listening until the websocket client is disposed, or the cancellation token is cancelled 
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        private async Task MessageListenerAsync(CancellationToken? cancelToken = null)
        {
            if (!cancelToken.HasValue)
            {
                cancelToken = CancellationToken.None;
            }

            try
            {
                // Loop continuously to read messages from the server
                while (true)
                {
                    if (cancelToken != null)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    var byteMessage = await ReadMessageAsync(cancelToken.Value);

                    // Had a websocket error if byteMessage is null, will handle that error state in the tryCatch
                    if (byteMessage != null)
                    {
                        // Convert the read bytes to our string of interest and raise the event handler that the message was received
                        string message = Encoding.UTF8.GetString(byteMessage).TrimEnd('\0'); // Get rid of the padding that is returned from the server
                        MessageReceived?.Invoke(this, message);
                    }
                }
            }
            catch (OperationCanceledException cancelEx)
            {
                App.Logger(this).Trace("HANDLE_EXCEPTION: Web socket listening cancelled");
                ChartBuilderEvents.TrackPlaybackSyncDisconnected("Web socket listening cancelled. Exception: " + cancelEx.Message);
                return;
            }
            catch (WebSocketException webSocketException)
            {
                App.Logger(this).Trace("HANDLE_EXCEPTION: Web socket disconnected");
                ChartBuilderEvents.TrackPlaybackSyncDisconnected("Web socket disconnected. In testing this happens when Playback Sync is closed. Could happen for other reasons. Exception: " + webSocketException.Message);
                return;
            }
            catch (Exception ex)
            {
                App.Logger(this).Error(ex, "HANDLE_EXCEPTION: Error while listening to websocket server");
                ChartBuilderEvents.TrackPlaybackSyncDisconnected("Unexpected exception while listening to websocket server: " + ex.Message);
                return;
            }
            finally
            {
                // Notify state changed if the web socket is closed
                var newState = _client?.State ?? WebSocketState.None;
                OnStateChanged(newState);
            }
        }

        private void OnStateChanged(WebSocketState state)
        {
            if (_lastKnownState != state)
            {
                State = state;
                _lastKnownState = state;
                StateChanged?.Invoke(this, state);
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }

        /// <summary>
        /// Reads the entire message we recieve
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Returns the entire message as a read only byte array</returns>
        private async Task<byte[]> ReadMessageAsync(CancellationToken token)
        {
            if (_client == null)
            {
                return null;
            }

            byte[] data = null;
            using (var dataMs = new MemoryStream())
            {
                byte[] buffer = new byte[256]; // This is entirely arbitrary. Since we are basically streaming this data until we finally get our message
                var bufferSegment = new ArraySegment<byte>(buffer);
                while (_client.State == WebSocketState.Open)
                {
                    var receiveResult = await _client.ReceiveAsync(bufferSegment, token);
                    // We have to write the bytes often because we are streaming them. The buffer can only hold so many bytes at a time.
                    // We need to continuously add the bytes read to the message (dataMS) until we receive the entire message
                    if (receiveResult.Count > 0)
                    {
                        await dataMs.WriteAsync(buffer, 0, receiveResult.Count);
                    }

                    // Keep reading while the message is incomplete.
                    if (!receiveResult.EndOfMessage && receiveResult.CloseStatus.GetValueOrDefault() != WebSocketCloseStatus.Empty)
                    {
                        // If the server closes the web socket connection, we'll never be actually notified in this loop
                        // We will only be notified in the client and go to the bottom of the while loop
                        // Handled here... and maybe the client's state changed is a different error and will need to be handled elsewhere
                        if (receiveResult.MessageType != WebSocketMessageType.Close)
                        {
                            continue;
                        }
                    }

                    // Convert our message into a byte array
                    data = dataMs.ToArray();

                    // Check to see if the server requests to close the connection
                    if(receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        App.Logger(this).Info("Server requested websocket connection to close");

                        if (_client.State == WebSocketState.CloseReceived)
                        {
                            await _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, token);
                        }

                        // Clean up our web socket client
                        OnStateChanged(WebSocketState.Closed);
                        Disconnect();
                    }

                    break;
                }

                dataMs.Seek(0, SeekOrigin.Begin);
                dataMs.Position = 0;
            }
            return data;
        }
    }
}
