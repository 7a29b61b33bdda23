/*
 * Single source of account state: device identifier, current account, token authorization, and
 * flags for authentication and each subscription kind. InitializeAsync, SaveAsync and DeleteAsync
 * manage the stored account, while the update methods apply an organization choice or a new
 * subscription state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IAccountProvider
    {
        
        string DeviceIdentifier { get; }

        /// <summary>
        /// Returns the current account
        /// <remarks>Throws an exception if there is not current account.</remarks>
        /// </summary>
        Account CurrentAccount { get; }

        TokenAccountAuthorization TokenAuth { get; }

        bool IsAuthenticated { get; }

        bool IsSubscribed { get; }

        bool HasRehearsalMixSubscription { get; }

        bool HasCloudSubscription { get; }
        bool HasChurchStreamingLicenseSubscription { get; }

        Task InitializeAsync();

        Task DeleteAsync();

        /// <summary>
        /// notifyAccountChange defaults to true, so a caller passes false to save without that
        /// notification.
        /// </summary>
        Task SaveAsync(Account account, bool notifyAccountChange = true);


        /// <summary>
        /// availableOrganizations is optional and defaults to null.
        /// </summary>
        Task UpdateOrganizationAsync(Organization organization, string token, bool isAdmin, int siteID, UserRole userRole, ChartBuilderAppSubscriptionState subscriptionState, 
            List<Organization> availableOrganizations = null);

        Task UpdateSubscriptionAsync(ChartBuilderAppSubscriptionState subscriptionState);

        /// <summary>
        /// Both hide flags default to false.
        /// </summary>
        List<ChartBuilderSubscriptionType> GetSubscriptionsToOffer(bool hideSPB = false, bool hideRmix = false);        
    }
}
