// Stand-in for the Android head's HTTP pipeline (ChartBuilder.XForms.Droid): every request of the app goes to the stand-in server at CHARTBUILDER_SERVER (default http://127.0.0.1:5080).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ChartBuilder.Core.API;

namespace ChartBuilder.Host
{
    public class HttpMessagePipelineFactory : IHttpMessagePipelineFactory
    {
        private static int _pending;

        // Requests sent and not yet answered: the screen waits for them before it shows.
        public static bool Pending => _pending > 0;

        public static Uri Server => new Uri(Environment.GetEnvironmentVariable("CHARTBUILDER_SERVER") is string server && server.Length > 0 ? server : "http://127.0.0.1:5080");

        public HttpMessageHandler Create() => new ToServerHandler { InnerHandler = new HttpClientHandler() };

        // Keeps the path and query of each request and sends it to the server set at the time instead of the address in the code.
        private class ToServerHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var server = Server;
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = server.Scheme, Host = server.Host, Port = server.Port }.Uri;
                Interlocked.Increment(ref _pending);
                try
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }
    }
}
