using System;
using System.Threading.Tasks;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.Core.Services
{
    public interface IPlaybackSyncService
    {
        event EventHandler<EventArgs> ConnectivityChanged;
        event EventHandler<EventArgs> IsActiveChanged;
        event EventHandler<EventArgs> SetlistChanged;
        PlaybackSyncConnectionState ConnectionState { get; }
        bool IsConnected { get; }
        bool SilenceUserDialogs { get; set; }
        bool IsActive { get; }
        bool IsTryingToReconnect { get; }
        PlaybackDevice ConnectedDevice { get; }
        int PlaybackSetlistSongID { get; }
        int PlaybackSetlistSongSectionID { get; }
        int PlaybackSongSectionID { get; }
        Task<LogicResultType> ConnectAsync(PlaybackDevice device = null, ReconnectStrategy reconnectStrategy = null, bool openSetlist = false);
        void TogglePlaybackSync(bool syncToPlayback, bool publishUpdateMessages = false);
        void Disconnect();
        Task<PlaybackSyncDevicesResult> DiscoverPlaybackDevicesAsync();
        Task RequestOpenSetlistWithPlaybackSyncAsync(bool autoUpdateSetlist = true);
    }
}
