/*
 * Manual-connect contract whose single awaitable operation reports its outcome as a
 * LogicResultType.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.LogicResults;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IPlaybackSyncManualConnectViewModel : IViewModel
    {
        Task<LogicResultType> ConnectAsync();
    }
}
