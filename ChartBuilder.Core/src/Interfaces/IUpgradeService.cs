/*
 * Two asynchronous upgrade steps: purging local storage and querying the store for version info.
 */
using System.Threading.Tasks;

namespace ChartBuilder.Core.Interfaces
{
    public interface IUpgradeService
    {
        Task PurgeLocalStorageOnUpgradeAsync();
        Task QueryStoreForAppVersionInfoAsync();
    }
}
