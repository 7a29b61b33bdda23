using System.Threading.Tasks;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Services
{
    public interface ISubscriptionStateUpdateService
    {
        Task ProcessSubscriptionStateChangedAsync(bool hasActiveContentSubscription);
        Task HandleSubscriptionRefreshAsync(ChartBuilderAppSubscriptionState oldSubscription, ChartBuilderAppSubscriptionState newSubscription);
    }
}
