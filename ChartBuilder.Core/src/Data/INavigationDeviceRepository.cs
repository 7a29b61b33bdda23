using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface INavigationDeviceRepository : IRepository<NavigationDevice>
    {
    }
}
