/*
 * Lets the user type an IPv4 address, optionally with a port, and connect the shared
 * IPlaybackSyncService to it directly. ConnectAsync checks network access, validates the text,
 * wraps it in a PlaybackDevice and connects with the service's own dialogs silenced, so problems
 * are reported inline through IpAddressValidationText. A successful address is saved to
 * preferences and preloaded into the field next time.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.ViewModels
{
    public class PlaybackSyncManualConnectViewModel : FormsViewModel, IPlaybackSyncManualConnectViewModel
    {
        private readonly IPlaybackSyncService _playbackSyncService;

        private string _ipAddressValidationText;
        /// <summary>
        /// Prefilled from the preference key that ConnectAsync writes after a successful
        /// connection, or empty if nothing is stored yet.
        /// </summary>
        private string _ipAddress = Preferences.Get("lastConnectedAddress", string.Empty);

        public PlaybackSyncManualConnectViewModel(IPlaybackSyncService playbackSyncService)
        {
            _playbackSyncService = playbackSyncService;
        }

        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                if (string.Equals(_ipAddress, value, StringComparison.Ordinal)) return;

                _ipAddress = value;
                RaisePropertyChanged(() => IpAddress);
            }
        }

        public string IpAddressValidationText
        {
            get => _ipAddressValidationText;
            set
            {
                if (string.Equals(_ipAddressValidationText, value, StringComparison.Ordinal)) return;

                _ipAddressValidationText = value;
                // ShowIpAddressValidationText is derived from this value, so its bindings are
                // notified too.
                RaisePropertyChanged(() => ShowIpAddressValidationText);
                RaisePropertyChanged(() => IpAddressValidationText);
            }
        }

        public bool ShowIpAddressValidationText
        {
            get => !string.IsNullOrEmpty(IpAddressValidationText);
        }

        public async Task<LogicResultType> ConnectAsync()
        {
            LogicResultType connectionResult = LogicResultType.Failed;
            // A call made while another is running returns Failed at once, without touching the
            // validation text or the service.
            if (IsBusy)
            {
                return connectionResult;
            }

            IsBusy = true;

            try
            {
                // Check connectivity
                if (App.Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineMessageGenericActionText);
                    return connectionResult;
                }

                IpAddressValidationText = string.Empty;

                // Regex check
                Match match = Regex.Match(IpAddress,
                                          @"^(\b25[0-5]|\b2[0-4][0-9]|\b[01]?[0-9][0-9]?)(\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)){3}(:\d+)?\z");
                if (!match.Success)
                {
                    IpAddressValidationText = AppResources.IPAddressValidationText;
                    return LogicResultType.Failed;
                }

                // The whole entered text, including any port suffix, goes into IpAddress and
                // SetlistName, and Port is fixed at 80. PlaybackHostDevice carries the
                // manual-entry marker that PlaybackSyncViewModel checks when the setlist changes.
                var device = new PlaybackDevice
                {
                    IpAddress = IpAddress,
                    SetlistName = IpAddress,
                    Port = 80,
                    PlaybackHostDevice = AppResources.IPAddressManualText,
                };

                // Failures here are shown as validation text under the field, so the service is
                // told not to raise its own dialogs during this call.
                _playbackSyncService.SilenceUserDialogs = true;
                connectionResult = await _playbackSyncService.ConnectAsync(device);
                if (connectionResult == LogicResultType.Success)
                {
                    Preferences.Set("lastConnectedAddress", IpAddress);
                }
                else
                {
                    IpAddressValidationText = AppResources.IPAddressNotFoundText;
                }
            }
            finally
            {
                // Runs on every exit, including the offline and invalid-address returns, so the
                // busy flag and the dialog setting are restored.
                IsBusy = false;
                _playbackSyncService.SilenceUserDialogs = false;
            }

            return connectionResult;
        }

        public override void Dispose()
        {
            // Disconnect is called if an attempt is still in progress when the view model is
            // disposed.
            if (IsBusy || _playbackSyncService.ConnectionState == PlaybackSyncConnectionState.Connecting)
            {
                _playbackSyncService.Disconnect();
            }

            base.Dispose();
        }
    }
}
