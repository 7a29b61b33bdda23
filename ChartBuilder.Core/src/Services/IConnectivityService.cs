using System;
using System.Net.Http;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public interface IConnectivityService
    {
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        bool IsConnected { get; }
        NetworkAccess NetworkAccess { get; }
        Task<Boolean> HasInternetConnectionAsync();
    }
}
