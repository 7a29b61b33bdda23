/*
 * Fetches application state asynchronously; additionalContext is optional and defaults to null.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Interfaces
{
    public interface IApplicationStateProvider
    {
        Task<ApplicationState> FetchAsync(string additionalContext = null);
    }
}
