using System.Net.Http;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.API
{
    /// <summary>
    /// Supplies the platform's HTTP message handler that every HttpClient of the app sends through.
    /// </summary>
    public interface IHttpMessagePipelineFactory : IFactory<HttpMessageHandler>
    {
    }
}
