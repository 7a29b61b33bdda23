/*
 * Base class for the status bar that keeps a playback-sync indicator in step with a playback sync
 * service, leaving drawing, theming and padding to subclasses. The constructor subscribes to the
 * service's connectivity and active-state events. Both handlers funnel into one method that reads
 * the service's current state and calls exactly one of the four abstract Show methods. Nothing is
 * shown at construction; the first indicator call happens only when one of those events fires.
 */
using System;

using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Services
{
    public abstract class StatusBarService : IStatusBarService
    {
        private readonly IPlaybackSyncService _playbackSyncService;

        public abstract float StatusBarPadding { get; protected set; }
        public abstract void HideStatusBar();
        public abstract void ShowStatusBar();
        public abstract void UpdateTheme(ApplicationTheme theme = ApplicationTheme.System);
        public abstract void ShowPlaybackSyncDisconnected();
        public abstract void ShowPlaybackSyncConnecting();
        public abstract void ShowPlaybackSyncConnected();
        public abstract void ShowPlaybackSyncInSync();

        public StatusBarService(IPlaybackSyncService playbackSyncService)
        {
            _playbackSyncService = playbackSyncService;
            _playbackSyncService.ConnectivityChanged += PlaybackSyncService_ConnectivityChanged;
            _playbackSyncService.IsActiveChanged += PlaybackSyncService_IsActiveChanged;
        }

        private void PlaybackSyncService_ConnectivityChanged(object sender, EventArgs e)
        {
            UpdatePlaybackSync();
        }

        private void PlaybackSyncService_IsActiveChanged(object sender, EventArgs e)
        {
            UpdatePlaybackSync();
        }

        /// <summary>
        /// Being connected and active together wins. Otherwise ConnectionState alone decides: a
        /// Connected state while inactive shows Connected, and any state other than Connecting or
        /// Connected shows Disconnected.
        /// </summary>
        private void UpdatePlaybackSync()
        {
            if (_playbackSyncService.IsConnected && _playbackSyncService.IsActive)
            {
                ShowPlaybackSyncInSync();
            }
            else
            {
                switch (_playbackSyncService.ConnectionState)
                {
                    case PlaybackSyncConnectionState.Connecting:
                        ShowPlaybackSyncConnecting();
                        break;

                    case PlaybackSyncConnectionState.Connected:
                        ShowPlaybackSyncConnected();
                        break;

                    default:
                        ShowPlaybackSyncDisconnected();
                        break;
                }
            }
        }
    }
}
