using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.Tests
{
    /// <summary>The platform services the core tests need, registered as a device head would.</summary>
    public static class CoreFixture
    {
        static readonly object Lock = new object();
        public static string Folder { get; } = Path.Combine(Path.GetTempPath(), "chartbuilder-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            lock (Lock)
            {
                if (SimpleIoc.Default.IsRegistered<ILogManager>()) return;
                Directory.CreateDirectory(Folder);
                SimpleIoc.Default.Register<ILogManager>(() => new NullLogManager());
                SimpleIoc.Default.Register<IEnvironmentService>(() => new FolderEnvironment());
            }
        }

        public static Account NewAccount(int userID, int organizationID) =>
            new Account(userID, "user" + userID, "First", "Last", 1, 1, new Organization(organizationID, "Org", null, userID), null, "token", "device", 0, 1);

        class NullLogManager : ILogManager, ILogger
        {
            public ILogger GetLog(string callerFilePath = "", string callerPropertyName = "") => this;
            public void Trace(string text, params object[] args) { }
            public void Debug(string text, params object[] args) { }
            public void Info(string text, params object[] args) { }
            public void Warn(string text, params object[] args) { }
            public void Error(string text, params object[] args) { }
            public void Error(Exception ex, string message, params object[] args) { }
            public void Fatal(string text, params object[] args) { }
            public void Fatal(Exception ex, string message, params object[] args) { }
        }

        class FolderEnvironment : IEnvironmentService
        {
            public string GetLocalFolderPath() => Folder;
            public ApplicationTheme GetOperatingSystemTheme() => ApplicationTheme.Light;
            public string GetResourceFolderPath() => Folder;
            public string GetDeviceID() => "device";
        }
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
