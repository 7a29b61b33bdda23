namespace ChartBuilder.Core.Services
{
    public enum PlaybackSyncConnectionState
    {
        NotConnected,
        Connecting,
        Connected,
        Disconnected
    }
}
