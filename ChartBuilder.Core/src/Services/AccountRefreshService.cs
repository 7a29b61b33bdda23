using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Re-fetches account and subscription information through the Dralalio service and passes the
    /// subscription states from before and after to the subscription update service. RefreshAsync
    /// reports success as a bool, and RefreshOnRoleChangeAsync triggers it only when the role has
    /// changed.
    /// </summary>
    public class AccountRefreshService : IAccountRefreshService
    {
        readonly IDralalioService _dralalioService;
        readonly ISubscriptionStateUpdateService _subscriptionStateUpdateService;
        readonly IAccountProvider _accountProvider;

        public AccountRefreshService(IDralalioService dralalioService, ISubscriptionStateUpdateService subscriptionStateUpdateService, IAccountProvider accountProvider)
        {
            _subscriptionStateUpdateService = subscriptionStateUpdateService;
            _dralalioService = dralalioService;
            _accountProvider = accountProvider;
        }

        public async Task<bool> RefreshAsync()
        {
            if(_accountProvider.CurrentAccount != null)
            {
                try
                {
                    App.Logger().Trace("Refreshing Account Information...");
                    // Read before the remote refresh so the update handler can compare it with the
                    // state the provider holds after the refresh.
                    var existingSubscription = _accountProvider.CurrentAccount.SubscriptionState;
                    // If the service returns false, the method returns false without calling the
                    // handler; exceptions from either call are logged and also end in false.
                    if (await _dralalioService.RefreshAccountInfoAsync())
                    {
                        var updatedSubscription = _accountProvider.CurrentAccount.SubscriptionState;
                        await _subscriptionStateUpdateService.HandleSubscriptionRefreshAsync(existingSubscription, updatedSubscription);
                        return true; 
                    }
                    else
                    {
                        //we might not have internet. Do nothing for now.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    App.Logger().Error(ex, "error refreshing subscription and account info. Likely Account got reset for expired authentication");
                }
            }
            return false;
        }

        public async Task RefreshOnRoleChangeAsync(UserRole latestUserRole)
        {
            // Example: with no current account, or a cached role equal to latestUserRole, the
            // refresh is skipped entirely.
            if(_accountProvider.CurrentAccount != null && latestUserRole != _accountProvider.CurrentAccount.UserRole)
            {
                App.Logger().Trace($"The user role has changed from {_accountProvider.CurrentAccount.UserRole} to {latestUserRole}. Refreshing Account...");
                await RefreshAsync();
            }
        }
    }
}
