/*
 * Persists the signed-in account and a per-install device identifier through an IAccountManager,
 * storing each as a username plus a string-to-string property bag. SaveAsync flattens an Account
 * into named string entries, with nested objects as JSON, and GetAsync reverses that mapping, so
 * the key names and formats used by the two methods must stay matched. GetAsync substitutes
 * defaults for optional entries absent from older stored data. A stored account that it fails to
 * read is logged, removed from storage and reported as null. GetDeviceIdentifierAsync keeps one
 * generated identifier under its own service ID, apart from the account record.
 */
using Chordinator.Core;

using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using TinyAccountManager.Abstraction;

using Newtonsoft.Json;

using Account = ChartBuilder.Core.Domain.Account;

namespace ChartBuilder.Core.Services
{
    public class TinyAccountStorageService : IAccountStorageService
    {
        private IAccountManager _accountManager;

        public TinyAccountStorageService(IAccountManager accountManager)
        {
            _accountManager = accountManager;
        }

        public Task DeleteAsync(string accountID)
        {
            return _accountManager.Remove(accountID);
        }

        public Task<bool> ExistsAsync(string accountID)
        {
            return _accountManager.Exists(accountID);
        }

        public async Task<Account> GetAsync(string accountID, string deviceID)
        {
            // Stays null when no account is stored under the ID or when reading it fails; this is
            // how callers see both cases.
            Account accountToGet = null;

            if (await _accountManager.Exists(accountID))
            {
                var account = await _accountManager.Get(accountID);

                // Props to Log
                var loggedProperties = account.Properties.Clone();
                loggedProperties.CleanSensitiveData();

                // Any exception while reading lands in the catch below: a missing required entry,
                // a value bool.Parse or Int32.Parse rejects, or JSON that cannot be deserialized.
                try
                {
                    //Better legacy key checking
                    bool isAdminkey = account.Properties.ContainsKey("IsAdminKey") && bool.Parse(account.Properties["IsAdminKey"]);
                    // Like IsAdminKey above, this flag and the next two count as false when
                    // absent; a present value must be text bool.Parse accepts, such as True or
                    // false.
                    bool isIndividual = account.Properties.ContainsKey("IsIndividual") && bool.Parse(account.Properties["IsIndividual"]);
                    bool isInternalUser = account.Properties.ContainsKey("IsInternalUser") && bool.Parse(account.Properties["IsInternalUser"]);
                    bool isRestricted = account.Properties.ContainsKey("IsRestrictedKey") && bool.Parse(account.Properties["IsRestrictedKey"]);
                    // Unlike the other flags, this one defaults to true when absent, so records
                    // that never stored it still allow pinned setlists.
                    bool allowsPinnedSetlist = !account.Properties.ContainsKey("AllowPinnedSetlistKey") || bool.Parse(account.Properties["AllowPinnedSetlistKey"]);
                    // Used only when no UserRoleKey was stored: an admin flag maps to
                    // OrganizationAdmin and everything else to TeamMember.
                    UserRole legacyRoleValue = isAdminkey ? UserRole.OrganizationAdmin : UserRole.TeamMember;

                    // First name, last name, organization, avatar URL and token are read without a
                    // ContainsKey check, so a record lacking any of them fails into the catch. The
                    // optional numeric entries fall back to 0, or to 1 for the site ID, and a
                    // missing Subscription entry gives a new default subscription state. The
                    // username must be the numeric user ID that SaveAsync writes.
                    accountToGet = new Account(
                        userID: int.Parse(account.Username),
                        userName: account.Properties.ContainsKey("AccountUserNameKey")
                                ? account.Properties["AccountUserNameKey"]
                                : null,
                        firstName: account.Properties["AccountFirstNameKey"],
                        lastName: account.Properties["AccountLastNameKey"],
                        // NOTE: Apparently Int32.Parse() throws expception when passed null, so use ternary here for NULL check
                        userAccessID: account.Properties.ContainsKey("AccountUserAccessKey")
                                    ? Int32.Parse(account.Properties["AccountUserAccessKey"])
                                    : 0,
                        siteID: account.Properties.ContainsKey("AccountUserSiteKey")
                                ? Int32.Parse(account.Properties["AccountUserSiteKey"])
                                : 1, // This is the default value
                        organization: JsonConvert.DeserializeObject<Organization>(account.Properties["OrganizationKey"]),
                        avatarUrl: account.Properties["AccountAvatarUrlKey"],
                        token: account.Properties["TokenKey"],
                        deviceIdentifier: deviceID,
                        orgOwnerUserID: account.Properties.ContainsKey("OrgOwnerUserIDKey")
                                   ? Int32.Parse(account.Properties["OrgOwnerUserIDKey"])
                                   : 0,
                        countryID: account.Properties.ContainsKey("CountryIDKey")
                                 ? Int32.Parse(account.Properties["CountryIDKey"])
                                 : 0,
                        isRestricted: isRestricted,
                        availableOrganizations: account.Properties.ContainsKey("AvailableOrganizationsKey") && account.Properties["AvailableOrganizationsKey"] != null
                                     ? JsonConvert.DeserializeObject<Organization[]>(account.Properties["AvailableOrganizationsKey"])
                                     : null,
                        isIndividual: isIndividual,
                        isAdmin: isAdminkey,
                        isInternalUser: isInternalUser,
                        userRole: account.Properties.ContainsKey("UserRoleKey")
                                ? (UserRole)System.Enum.Parse(typeof(UserRole), account.Properties["UserRoleKey"])
                                : legacyRoleValue,
                        allowPinnedSetlist: allowsPinnedSetlist,
                        subscriptionState: account.Properties.ContainsKey("Subscription")
                                         ? JsonConvert.DeserializeObject<ChartBuilderAppSubscriptionState>(account.Properties["Subscription"])
                                         : new ChartBuilderAppSubscriptionState());

                    // The trace is written only after the Account is built, so a failed read logs
                    // the error message instead.
                    App.Logger().Trace($"Getting account for user [{account.Username}] with properties [{loggedProperties.ToJson(true)}]");
                }
                catch (Exception e)
                {
                    App.Logger().Error(e, $"Exception occurred while fetching account for user ID [{account.Username}] with properties\n\t [{loggedProperties.ToJson(true)}]");

                    // The unreadable record is removed from storage, and the method then returns
                    // null rather than rethrowing.
                    await this.DeleteAsync(accountID);
                }
            }
            return accountToGet;
        }

        public async Task<string> GetDeviceIdentifierAsync()
        {
            string deviceID;
            // Stored under its own service ID, apart from the account record that SaveAsync writes
            // under a different one.
            var accountID = "com.welrodex.chartbuilder.deviceid";
            TinyAccountManager.Abstraction.Account account;

            if (await _accountManager.Exists(accountID))
            {
                App.Logger().Trace("Found existing Device ID");
                account = await _accountManager.Get(accountID);
                deviceID = account.Username;
            }
            else
            {
                // The first call on a fresh install generates a GUID string and saves it as the
                // username; later calls return that stored value, so the identifier stays fixed
                // while the entry exists.
                deviceID = Guid.NewGuid().ToString();

                App.Logger().Trace("Creating new Device ID");

                account = new TinyAccountManager.Abstraction.Account()
                {
                    ServiceId = accountID,
                    Username = deviceID
                };

                // A failure here propagates to the caller, unlike the failure handling in
                // SaveAsync.
                await _accountManager.Save(account);
            }
            return deviceID;
        }

        public async Task SaveAsync(Account account)
        {
            // Every value is stored as a string. Numbers, bools and the role go through ToString,
            // which GetAsync reads back with Int32.Parse, bool.Parse and Enum.Parse, and objects
            // go through JSON. AvailableOrganizations is stored as null when absent, which
            // GetAsync's null check turns back into null.
            var dataToSave = new Dictionary<string, string>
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
                { "IsIndividual", account.IsIndividual.ToString() },
                { "IsAdminKey", account.IsAdmin.ToString() },
                { "IsInternalUser", account.IsInternalUser.ToString() },
                { "Subscription", JsonConvert.SerializeObject(account.SubscriptionState) },
                { "CountryIDKey", account.CountryID.ToString() },
                { "IsRestrictedKey", account.IsRestricted.ToString() },
                { "OrgOwnerUserIDKey", JsonConvert.SerializeObject(account.OrgOwnerUserID) },
                { "UserRoleKey", account.UserRole.ToString() },
                { "AllowPinnedSetlistKey", account.AllowPinnedSetlist.ToString() },
            };

            var loggedProperties = dataToSave.Clone();
            loggedProperties.CleanSensitiveData();

            // Username holds the numeric user ID, the form GetAsync expects when it calls
            // int.Parse on it.
            var accountToSave = new TinyAccountManager.Abstraction.Account
            {
                ServiceId = "com.welrodex.chartbuilder",
                Username = account.UserID.ToString(),
                Properties = dataToSave
            };

            App.Logger().Trace($"Saving account for user [{account.UserID}] with properties [{loggedProperties.ToJson(true)}]");

            // Save failures are logged and swallowed, so callers of SaveAsync are not told that
            // nothing was stored.
            try
            {
                //SAVE!!!
                await _accountManager.Save(accountToSave);
            }
            catch (Exception e)
            {
                App.Logger().Error(e, $"Failed to save account for user [{account.UserID}]\n with properties [{loggedProperties.ToJson(true)}]");
            }
        }
    }
}
