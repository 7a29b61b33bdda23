using System;
using System.Net.Http;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;

namespace ChartBuilder.Core.API
{
    public class HttpClientFactory : IFactory<HttpClient>
    {
        private readonly HttpMessageHandler _messageHandler;
        private readonly IApiEnvironmentService _apiEnvironmentService;

        public HttpClientFactory(IHttpMessagePipelineFactory httpMessagePipelineFactory, IApiEnvironmentService apiEnvironmentService)
        {
            _messageHandler = httpMessagePipelineFactory.Create();
            _apiEnvironmentService = apiEnvironmentService;
        }

        public HttpClient Create()
        {
            // The handler is shared, so each client is cheap and takes the base address of the environment selected now
            return new HttpClient(_messageHandler, false)
            {
                BaseAddress = new Uri(_apiEnvironmentService.BaseAddress)
            };
        }
    }
}
