using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public interface INetworkAccessPermissionsService
    {
        Task<bool> CheckAsync();
    }
}
