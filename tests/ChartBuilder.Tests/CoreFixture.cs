using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Tests
{
    public static class CoreFixture
    {
        /// <summary>The core tests run on the services the program registers at its start.</summary>
        public static void Init() => _ = AppFixture.App;

        public static Account NewAccount(int userID, int organizationID) =>
            new Account(userID, "user" + userID, "First", "Last", 1, 1, new Organization(organizationID, "Org", null, userID), null, "token", "device", 0, 1);
    }

    public class FixedLocale : ILocale
    {
        CultureInfo _culture;
        public FixedLocale(string name) { _culture = new CultureInfo(name); }
        public CultureInfo GetCurrentCultureInfo() => _culture;
        public void Set(CultureInfo ci) => _culture = ci;
        public string GetCurrentRegionInfo() => "US";
    }

    public class SignedInAccount : IAccountProvider
    {
        public SignedInAccount(Account account) { CurrentAccount = account; }
        public string DeviceIdentifier => "device";
        public Account CurrentAccount { get; private set; }
        public TokenAccountAuthorization TokenAuth => null;
        public bool IsAuthenticated => CurrentAccount != null;
        public bool IsSubscribed => false;
        public bool HasRehearsalMixSubscription => false;
        public bool HasCloudSubscription => false;
        public bool HasChurchStreamingLicenseSubscription => false;
        public Task InitializeAsync() => Task.CompletedTask;
        public Task DeleteAsync() { CurrentAccount = null; return Task.CompletedTask; }
        public Task SaveAsync(Account account, bool notifyAccountChange = true) { CurrentAccount = account; return Task.CompletedTask; }
        public Task UpdateOrganizationAsync(Organization organization, string token, bool isAdmin, int siteID, UserRole userRole, ChartBuilderAppSubscriptionState subscriptionState, List<Organization> availableOrganizations = null) => Task.CompletedTask;
        public Task UpdateSubscriptionAsync(ChartBuilderAppSubscriptionState subscriptionState) => Task.CompletedTask;
        public List<ChartBuilderSubscriptionType> GetSubscriptionsToOffer(bool hideSPB = false, bool hideRmix = false) => new List<ChartBuilderSubscriptionType>();
    }
}
