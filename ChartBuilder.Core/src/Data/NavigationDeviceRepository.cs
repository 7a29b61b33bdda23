/*
 * Repository for NavigationDevice records stored as NavigationDeviceBlob, with all behavior
 * inherited from the generic Repository base.
 */
using ChartBuilder.Core.Data.Blobs;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Data
{
    public class NavigationDeviceRepository : Repository<NavigationDevice, NavigationDeviceBlob>, INavigationDeviceRepository
    {
        public NavigationDeviceRepository(IAccountProvider accountProvider) : base(accountProvider)
        {
        }
    }
}
