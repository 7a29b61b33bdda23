/*
 * Stores an Account as one JSON string in Xamarin.Essentials SecureStorage. SaveAsync flattens the
 * account into a string dictionary inside a SecureAccount, and GetAsync rebuilds an Account from
 * that dictionary, using defaults for optional keys and deleting the entry if rebuilding fails.
 * Both methods log a cloned copy of the properties after CleanSensitiveData, so the live
 * dictionary is never changed for logging. A device identifier is created once through
 * IEnvironmentService and reused from storage afterwards.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Services
{
    public class SecureAccountStorageService : IAccountStorageService
    {
        public Task DeleteAsync(string accountID)
        {
            try
            {
                // Failures from the platform store are logged and not rethrown; the returned task
                // always completes successfully.
                SecureStorage.Remove(accountID);
            }
            catch (Exception ex)
            {
                App.Logger(nameof(SecureAccountStorageService), nameof(DeleteAsync)).Error(ex, "Delete failed for secure storage. secure storage not supported");
            }
            
            return Task.CompletedTask;
        }

        public async Task<bool> ExistsAsync(string accountID)
        {
            string account = await SecureStorage.GetAsync(accountID);
            // A missing or empty stored value both count as "no account".
            return !string.IsNullOrEmpty(account);
        }

        public async Task<Account> GetAsync(string accountID, string deviceID)
        {
            // Remains null when no entry exists or when the rebuild below fails.
            Account accountToGet = null;
            var accountString = await SecureStorage.GetAsync(accountID);

            if (!string.IsNullOrEmpty(accountString))
            {
                // Deserialization happens outside the try block, so malformed JSON raises an error
                // to the caller rather than deleting the entry.
                var secureAccount = JsonConvert.DeserializeObject<SecureAccount>(accountString);
                var loggedAccountProperties = secureAccount.Properties.Clone();
                loggedAccountProperties.CleanSensitiveData();

                try
                {
                    // Flags that are missing read as false; present values must be "True" or
                    // "False" in any case, as written by bool.ToString in SaveAsync, or bool.Parse
                    // throws and the entry is deleted.
                    bool isAdmin = secureAccount.Properties.ContainsKey("IsAdminKey") && bool.Parse(secureAccount.Properties["IsAdminKey"]);
                    bool isIndividual = secureAccount.Properties.ContainsKey("IsIndividual") && bool.Parse(secureAccount.Properties["IsIndividual"]);
                    bool isInternalUser = secureAccount.Properties.ContainsKey("IsInternalUser") && bool.Parse(secureAccount.Properties["IsInternalUser"]);
                    bool isRestricted = secureAccount.Properties.ContainsKey("IsRestrictedKey") && bool.Parse(secureAccount.Properties["IsRestrictedKey"]);
                    // AllowPinnedSetlist is the one flag that defaults to true when its key is
                    // missing.
                    bool allowPinnedSetlist = !secureAccount.Properties.ContainsKey("AllowPinnedSetlistKey") || bool.Parse(secureAccount.Properties["AllowPinnedSetlistKey"]);
                    // Used only when UserRoleKey is missing: a stored IsAdminKey of "True" gives
                    // OrganizationAdmin, and anything else gives TeamMember.
                    Core.Enum.UserRole defaultRole = isAdmin ? Core.Enum.UserRole.OrganizationAdmin : Core.Enum.UserRole.TeamMember;

                    // FirstName, LastName, Organization, AvatarUrl and Token are read without a
                    // key check, so a missing key throws KeyNotFoundException and the entry is
                    // deleted. Optional ints default to 0, except siteID, which defaults to 1. The
                    // username must parse as the int user ID that SaveAsync wrote.
                    accountToGet = new Account(
                        userID: int.Parse(secureAccount.Username),
                        userName: secureAccount.Properties.ContainsKey("AccountUserNameKey") ? secureAccount.Properties["AccountUserNameKey"] : null,
                        firstName: secureAccount.Properties["AccountFirstNameKey"],
                        lastName: secureAccount.Properties["AccountLastNameKey"],
                        userAccessID: secureAccount.Properties.ContainsKey("AccountUserAccessKey") ? int.Parse(secureAccount.Properties["AccountUserAccessKey"]) : 0,
                        siteID: secureAccount.Properties.ContainsKey("AccountUserSiteKey") ? int.Parse(secureAccount.Properties["AccountUserSiteKey"]) : 1,
                        organization: JsonConvert.DeserializeObject<Organization>(secureAccount.Properties["OrganizationKey"]),
                        avatarUrl: secureAccount.Properties["AccountAvatarUrlKey"],
                        token: secureAccount.Properties["TokenKey"],
                        deviceIdentifier: deviceID,
                        orgOwnerUserID: secureAccount.Properties.ContainsKey("OrgOwnerUserIDKey") ? int.Parse(secureAccount.Properties["OrgOwnerUserIDKey"]) : 0,
                        countryID: secureAccount.Properties.ContainsKey("CountryIDKey") ? int.Parse(secureAccount.Properties["CountryIDKey"]) : 0,
                        isRestricted: isRestricted,
                        availableOrganizations: secureAccount.Properties.ContainsKey("AvailableOrganizationsKey") && secureAccount.Properties["AvailableOrganizationsKey"] != null ? JsonConvert.DeserializeObject<Organization[]>(secureAccount.Properties["AvailableOrganizationsKey"]) : null,
                        isIndividual: isIndividual,
                        isAdmin: isAdmin, 
                        isInternalUser: isInternalUser,
                        userRole: secureAccount.Properties.ContainsKey("UserRoleKey") ? (Core.Enum.UserRole)Enum.Parse(typeof(Core.Enum.UserRole), secureAccount.Properties["UserRoleKey"]) : defaultRole,
                        allowPinnedSetlist: allowPinnedSetlist,
                        subscriptionState: secureAccount.Properties.ContainsKey("Subscription") ? JsonConvert.DeserializeObject<ChartBuilderAppSubscriptionState>(secureAccount.Properties["Subscription"]) : default);

                    // Logged only after the account has been built successfully.
                    App.Logger(nameof(SecureAccountStorageService), nameof(GetAsync)).Trace($"Getting account for user [{secureAccount.Username}] with properties [{loggedAccountProperties.ToJson()}]");
                }
                catch (Exception exception)
                {
                    App.Logger(nameof(SecureAccountStorageService), nameof(GetAsync)).Error(exception, $"Exception occurred while fetching account for user ID [{secureAccount.Username}] with properties\n\t [{loggedAccountProperties.ToJson()}]");
                    // Deleting the entry means the next GetAsync or ExistsAsync reports no
                    // account, and null is returned this time as well.
                    await DeleteAsync(accountID);
                }
            }

            return accountToGet;
        }

        public async Task<string> GetDeviceIdentifierAsync()
        {
            // The first call finds nothing, gets an ID from IEnvironmentService and stores it;
            // later calls return the stored value.
            string deviceID = await SecureStorage.GetAsync("com.welrodex.chartbuilder.deviceid");

            if (string.IsNullOrEmpty(deviceID))
            {
                IEnvironmentService environmentService = SimpleIoc.Default.GetInstance<IEnvironmentService>();
                deviceID = environmentService.GetDeviceID();
                await SecureStorage.SetAsync("com.welrodex.chartbuilder.deviceid", deviceID);
            }

            return deviceID;
        }

        public async Task SaveAsync(Account account)
        {
            // Every value is stored as a string; ints and bools use ToString, and objects are
            // stored as JSON. GetAsync reverses each of these.
            Dictionary<string, string> properties = new Dictionary<string, string>()
            {
                { "AccountUserNameKey", account.UserName },
                { "AccountFirstNameKey", account.FirstName },
                { "AccountLastNameKey", account.LastName },
                { "AccountAvatarUrlKey", account.AvatarUrl },
                { "AccountUserAccessKey", account.UserAccessID.ToString() },
                { "AccountUserSiteKey", account.SiteID.ToString() },
                { "OrganizationKey", JsonConvert.SerializeObject(account.SelectedOrganization) },
                { "TokenKey", account.Token },
                { "AvailableOrganizationsKey", account.AvailableOrganizations != null ? JsonConvert.SerializeObject(account.AvailableOrganizations) : null },
                { "IsAdminKey", account.IsAdmin.ToString() },
                { "IsIndividual", account.IsIndividual.ToString() },
                { "IsInternalUser", account.IsInternalUser.ToString() },
                { "Subscription", JsonConvert.SerializeObject(account.SubscriptionState) },
                { "OrgOwnerUserIDKey", account.OrgOwnerUserID.ToString() },
                { "CountryIDKey", account.CountryID.ToString() },
                { "IsRestrictedKey", account.IsRestricted.ToString() },
                { "UserRoleKey", account.UserRole.ToString() },
                { "AllowPinnedSetlistKey", account.AllowPinnedSetlist.ToString() }
            };

            // Sensitive entries are cleaned on a clone, so the stored dictionary keeps the token.
            var loggedProperties = properties.Clone();
            loggedProperties.CleanSensitiveData();

            SecureAccount secureAccount = new SecureAccount
            {
                ServiceId = "com.welrodex.chartbuilder",
                Username = account.UserID.ToString(),
                Properties = properties
            };

            App.Logger(nameof(SecureAccountStorageService), nameof(SaveAsync)).Trace($"Saving account for user [{account.UserID}] with properties [{loggedProperties.ToJson()}]");

            try 
            {
                var accountJson = JsonConvert.SerializeObject(secureAccount);
                await SecureStorage.SetAsync(secureAccount.ServiceId, accountJson);
            }
            catch (Exception ex) 
            {
                // Save failures are only logged; the returned task still completes successfully,
                // so callers cannot tell that nothing was stored.
                App.Logger(nameof(SecureAccountStorageService), nameof(SaveAsync)).Error(ex, $"Failed to save account for user [{account.UserID}]\n with properties [{loggedProperties.ToJson()}]");
            }
        }
    }
}
