/*
 * Reports network access as always permitted, returning an already completed task that holds true.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Services;

namespace ChartBuilder.XForms.Droid.Services
{
    public class NetworkAccessPermissionsService : INetworkAccessPermissionsService
    {
        public Task<bool> CheckAsync()
        {
            return Task.FromResult(true);
        }
    }
}
