/*
 * Reports network state from Xamarin.Essentials and confirms real internet reachability with an
 * HTTP HEAD request to the API's connection-check resource. Results are cached for 15 seconds.
 * Callers that arrive while a check is in flight await the same task instead of sending another
 * request. Platform connectivity changes are forwarded through the ConnectivityChanged event.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;

namespace ChartBuilder.Core.Services
{
    public class ConnectivityService : IConnectivityService
    {
        public const int CONNECTION_CHECK_INTERVAL_SECONDS = 15;
        public const int CONNECTION_CHECK_TIMEOUT_SECONDS = 5;

        private Boolean _hasInternetConnection { get; set; }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Lazy creation means the HTTP pipeline factory is resolved from the IoC container on the
        /// first check rather than at construction; the 5-second timeout bounds each check.
        /// </summary>
        private Lazy<HttpClient> _httpClient { get; } = new Lazy<HttpClient>(() => new HttpClient(SimpleIoc.Default.GetInstance<IHttpMessagePipelineFactory>().Create())
        {
            Timeout = TimeSpan.FromSeconds(CONNECTION_CHECK_TIMEOUT_SECONDS)
        });
        private DateTime _lastInternetCheck { get; set; } = DateTime.MinValue;
        private Task<Boolean> _pendingInternetCheck;

        public ConnectivityService()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;

        public async Task<Boolean> HasInternetConnectionAsync()
        {
            if (!IsConnected)
            {
                return false;
            }

            if (_pendingInternetCheck != null)
            {
                return await _pendingInternetCheck;
            }

            // Example: a check started at 10:00:00 sets _lastInternetCheck, so calls up to
            // 10:00:15 return the cached result without a request.
            if (DateTime.Now < _lastInternetCheck.AddSeconds(CONNECTION_CHECK_INTERVAL_SECONDS))
            {
                App.Logger().Trace($"Returning previous connection status: {_hasInternetConnection}");
                return _hasInternetConnection;
            }

            _lastInternetCheck = DateTime.Now;
            // Starting from false means a failed response or a thrown request is reported as no
            // connection.
            _hasInternetConnection = false;
            var pendingCheck = new TaskCompletionSource<Boolean>();
            _pendingInternetCheck = pendingCheck.Task;

            try
            {
                App.Logger().Trace("Checking connection status");
                var response = await _httpClient.Value.SendAsync(new HttpRequestMessage(HttpMethod.Head, ApiResourceString.ConnectionCheck));
                _hasInternetConnection = response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                App.Logger().Error(e, "Error trying to determine connection status");
            }

            // Callers waiting on the shared task receive the same value this call returns.
            _pendingInternetCheck = null;
            pendingCheck.SetResult(_hasInternetConnection);
            return _hasInternetConnection;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            App.Logger().Trace($"Connectivity Changed. Current network access: {e.NetworkAccess}");
            ConnectivityChanged?.Invoke(this, e);
        }
    }
}
