/*
 * Backs the playback sync screen. It lists devices found through IPlaybackSyncService discovery,
 * connects to or disconnects from a tapped device, and forwards setlist-open requests to the
 * service. RefreshDevicesAsync is the shared path that rebuilds PlaybackDevices: it runs discovery
 * when nothing is connected, and otherwise shows a one-item list holding the connected device.
 * Initialization, disconnecting and the refresh command all go through it. InitializeAsync turns
 * off app-wide API failure notifications and subscribes to SetlistChanged, and Dispose undoes
 * both. A one-time welcome is raised through OpenWelcomeRequested and remembered through
 * IUserNotificationFlagService.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.ViewModels
{
    public class PlaybackSyncViewModel : FormsViewModel, IPlaybackSyncViewModel
    {
        private readonly IUserNotificationFlagService _userNotificationFlagService;
        private readonly ISystemInfoProvider _systemInfoProvider;

        private const UserNotification NOTIFICATION = UserNotification.NewToPlaybackSync;

        /// <summary>
        /// Guards ConnectToPlaybackDevice separately from IsBusy, so taps made during a connection
        /// attempt are ignored.
        /// </summary>
        private bool _busyConnecting;
        private ReconnectStrategy _syncReconnectStrategy;

        private ObservableCollection<PlaybackDevice> _playbackDevices;
        private IPlaybackSyncService _syncService;

        public PlaybackSyncViewModel(IPlaybackSyncService syncService,
                                     IUserNotificationFlagService userNotificationFlagService,
                                     ISystemInfoProvider systemInfoProvider)
        {
            SyncService = syncService;
            _userNotificationFlagService = userNotificationFlagService;
            _systemInfoProvider = systemInfoProvider;

            // Created once from a five-minute and a two-second span and passed to every
            // ConnectAsync call made from the list.
            _syncReconnectStrategy = new ReconnectStrategy(TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(2));

            PlaybackDevices = new ObservableCollection<PlaybackDevice>();
            RefreshDevicesCommand = new RelayCommand(async () => await RefreshDevicesAsync(silent: false));
            OpenHowToConnectCommand = new RelayCommand(async () => await OpenHowToConnect());
            ConnectToPlaybackDeviceCommand = new RelayCommand<PlaybackDevice>(ConnectToPlaybackDevice);
            DisconnectFromPlaybackDeviceCommand = new RelayCommand(DisconnectFromPlaybackDevice);
            OpenSetlistCommand = new RelayCommand(async () => await OpenSetlistAsync());
        }

        public event Action OpenWelcomeRequested;

        public ICommand RefreshDevicesCommand { get; }
        public ICommand OpenHowToConnectCommand { get; }
        public ICommand ConnectToPlaybackDeviceCommand { get; }
        public ICommand DisconnectFromPlaybackDeviceCommand { get; }
        public ICommand OpenSetlistCommand { get; }

        public ObservableCollection<PlaybackDevice> PlaybackDevices
        {
            get => _playbackDevices;
            private set
            {
                if (Equals(_playbackDevices, value)) return;

                _playbackDevices = value;
                // HasDevices is computed from this collection, so its change is raised alongside.
                RaisePropertyChanged(() => HasDevices);
                RaisePropertyChanged(() => PlaybackDevices);
            }
        }

        public IPlaybackSyncService SyncService
        {
            get => _syncService;
            private set
            {
                if (Equals(_syncService, value)) return;

                _syncService = value;
                RaisePropertyChanged(() => SyncService);
            }
        }

        public bool HasDevices
        {
            // A null collection makes the lifted comparison false, so HasDevices reads false then
            // as well.
            get => PlaybackDevices?.Count > 0;
        }

        public override async Task InitializeAsync(System.Collections.Generic.Dictionary<string, string> args)
        {
            // We don't want to show generic 'could not reach the API' error messages when we're in this view
            App.NotifyUserOnApiFailure = false;

            await base.InitializeAsync(args);

            SyncService.SetlistChanged += SyncService_SetlistChanged;

            // Only show the welcome notification after the refresh has completed successfully.
            // If the user is offline we won't show it on the first time.
            bool refreshCompleted = await RefreshDevicesAsync(silent: true);
            // refreshCompleted is false after a silent refresh while offline or after a failed
            // discovery. In that case the welcome waits for a later InitializeAsync.
            if (refreshCompleted)
            {
                await CheckToShowWelcomeToSyncNotificationAsync();
            }
        }

        public override void Dispose()
        {
            // Important reset this value!
            App.NotifyUserOnApiFailure = true;

            base.Dispose();

            // Removes the handler added in InitializeAsync, so a disposed instance stops reacting
            // to setlist changes.
            SyncService.SetlistChanged -= SyncService_SetlistChanged;
        }

        private async void SyncService_SetlistChanged(object sender, EventArgs e)
        {
            // The setlist opens automatically only for a device connected through manual IP entry.
            // That device is recognised by the IPAddressManualText marker set in
            // PlaybackSyncManualConnectViewModel. The handler is async void because it is an event
            // handler.
            if (SyncService.IsConnected && SyncService.ConnectedDevice != null && SyncService.ConnectedDevice.PlaybackHostDevice == AppResources.IPAddressManualText)
            {
                await OpenSetlistAsync();
            }
        }

        private async Task CheckToShowWelcomeToSyncNotificationAsync()
        {
            bool hasShownWelcomeNotification = await _userNotificationFlagService.HasShownNotificationAsync(NOTIFICATION);
            if (!hasShownWelcomeNotification)
            {
                // The event is raised and the flag stored whether or not anything subscribes, so
                // the welcome is offered only once.
                OpenWelcomeRequested?.Invoke();

                await _userNotificationFlagService.SetFlagForNotificationAsync(NOTIFICATION,
                                                                               value: true);
            }
        }

        private async Task<bool> RefreshDevicesAsync(bool silent)
        {
            // completed stays false for a silent refresh while offline and for a failed discovery.
            // In those cases the existing list is left unchanged.
            var completed = false;

            await RunIsBusyTaskAsync(async () =>
            {
                // Only discover if we aren't currently connected to anything
                if (SyncService.ConnectionState == PlaybackSyncConnectionState.NotConnected)
                {
                    // If we're offline we can't really search for devices. We can't change connectivity state during sync anyway.
                    if (App.Connectivity.IsConnected)
                    {
                        PlaybackSyncDevicesResult devicesResult = await SyncService.DiscoverPlaybackDevicesAsync();
                        if (devicesResult.IsSuccess)
                        {
                            completed = true;
                            // A successful discovery replaces the collection with a new instance,
                            // which raises PlaybackDevices and HasDevices.
                            PlaybackDevices = devicesResult.Payload.AsObservableCollection();
                        }
                    }
                    else if (!silent)
                    {
                        // A non-silent refresh counts as completed once the offline dialog has
                        // been shown.
                        completed = true;
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineMessageGenericActionText);
                    }
                }
                else
                {
                    completed = true;
                    // Any state other than NotConnected, including Connecting, shows only the
                    // service's ConnectedDevice.
                    PlaybackDevices = new ObservableCollection<PlaybackDevice> { SyncService.ConnectedDevice };
                }
            });

            return completed;
        }

        private async void DisconnectFromPlaybackDevice()
        {
            if (SyncService.IsConnected)
            {
                SyncService.Disconnect();
            }

            // Refreshing afterwards runs discovery again once the service reports NotConnected. It
            // runs silently, so an offline user gets no dialog here.
            await RefreshDevicesAsync(silent: true);
        }

        private async void ConnectToPlaybackDevice(PlaybackDevice device)
        {
            if (_busyConnecting || device == null) return;

            if (App.Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineMessageGenericActionText);
                return;
            }

            _busyConnecting = true;
            try
            {
                // Read before the statuses below are reset. Tapping a NotConnected device means
                // connect, while tapping a Connected or Connecting device means disconnect.
                var connectDevice = device.ConnectionStatus == PlaybackSyncConnectionState.NotConnected;

                var connectedDevice = PlaybackDevices.FirstOrDefault(d => d.ConnectionStatus == PlaybackSyncConnectionState.Connected);
                if (connectedDevice != null)
                {
                    // Whatever was tapped, the entry marked Connected is first reset locally, so
                    // at most one entry shows as connected.
                    connectedDevice.ConnectionStatus = PlaybackSyncConnectionState.NotConnected;
                }

                if (connectDevice)
                {
                    device.ConnectionStatus = PlaybackSyncConnectionState.Connecting;

                    // Example: with A Connected and B NotConnected, tapping B resets A, marks B
                    // Connecting and connects it with the shared reconnect strategy. On success,
                    // every entry whose status is not Connected at that moment is removed.
                    LogicResultType connectionResult = await SyncService.ConnectAsync(device, _syncReconnectStrategy);
                    if (connectionResult == LogicResultType.Success)
                    {
                        // Only keep the connected device in the list
                        var notConnectedDevices = PlaybackDevices.Where(d => d.ConnectionStatus != PlaybackSyncConnectionState.Connected).ToList();
                        foreach (PlaybackDevice notConnectedDevice in notConnectedDevices)
                        {
                            PlaybackDevices.Remove(notConnectedDevice);
                        }
                    }
                    else
                    {
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.PlaybackSyncConnectionFailedMessageText,
                                                                      AppResources.PlaybackSyncConnectionFailedTitleText);
                    }
                }
                else
                {
                    // This call is not awaited because the method is async void, so
                    // _busyConnecting is cleared before its refresh finishes.
                    DisconnectFromPlaybackDevice();
                }
            }
            finally
            {
                _busyConnecting = false;
            }
        }

        private Task OpenSetlistAsync()
        {
            // SetlistChanged also routes here for manually connected devices.
            return SyncService.RequestOpenSetlistWithPlaybackSyncAsync();
        }

        private Task OpenHowToConnect()
        {
            // Opens the how-to link from AppResources through the base class helper.
            return OpenWebLinkAsync(AppResources.PlaybackSyncHowToLink);
        }
    }
}
