/*
 * Signs users in or registers them through the API, turns the API result into an account saved by
 * the account provider, and handles choosing, creating, refreshing and leaving organizations.
 * AuthenticateAsync and RegisterAccountAsync both go through ProcessAuthenticationResultAsync,
 * which maps the result type and builds the account. When that result lists more than one
 * organization and one matches its customer ID, it also caches a "DefaultOrgResult" entry for an
 * hour. SelectOrganizationAsync checks that entry first and, if the chosen organization is the
 * marked default, uses it instead of calling the API. Switching to an organization with a
 * different ID purges offline data before the new token and subscription state are stored, and
 * logging out purges data, deletes the account and then broadcasts a LoggedOutMessage.
 */
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Holds no state of its own; its methods coordinate through the account provider's
    /// CurrentAccount and the shared "DefaultOrgResult" cache key.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IChartBuilderAPI _api;
        private readonly IAccountProvider _accountProvider;
        private readonly IRepositoryService _repoService;
        private readonly ICacheService _cacheService;

        public AuthenticationService(IChartBuilderAPI api, IAccountProvider accountProvider, IRepositoryService repoService, ICacheService cacheService)
        {
            _api = api;
            _accountProvider = accountProvider;
            _repoService = repoService;
            _cacheService = cacheService;
        }

        public async Task<AuthenticationResult> AuthenticateAsync(string username, string password)
        {
            // Read once so the same identifier is both sent to the API and stored on the resulting
            // account.
            var deviceIdentifier = _accountProvider.DeviceIdentifier;

            ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.Login);
            var apiResult = await _api.AuthenticateAsync(username, password, deviceIdentifier);

            return await ProcessAuthenticationResultAsync(apiResult, deviceIdentifier);
        }

        /// <summary>
        /// Retrieve a new authentication string and save it to the account
        /// </summary>
        public async Task<OrganizationSelectionResult> SelectOrganizationAsync(int organizationID)
        {
            // An entry exists only if a recent sign-in or registration returned several
            // organizations with one matching its customer ID, and it lapses after an hour.
            var cachedResult = _cacheService.Get<AuthenticationResultDTO>("DefaultOrgResult");

            // Track the selection action
            if(_accountProvider.CurrentAccount?.SelectedOrganization == null)
                ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.SelectOrganization);
            else
                ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.SwitchOrganizations);

            // The entry is removed whenever it is found, even if the chosen organization is not
            // the marked default, so it is used at most once; a non-matching choice falls through
            // to the API call below.
            if (cachedResult != null)
            {
                // Remove key from cache
                _cacheService.Remove("DefaultOrgResult");

                // Check the stored organizations
                var org = _accountProvider.CurrentAccount.AvailableOrganizations.FirstOrDefault(o => o.IsDefault && o.ID == organizationID);

                // Requires both IsDefault and a matching ID; CurrentAccount is dereferenced here
                // without the null check used for tracking above.
                if (org != null)
                {
                    // The cached DTO's Type holds the default organization's own result, so this
                    // classifies that organization's status rather than the whole sign-in.
                    var resultType = ResolveAuthenticationResult(cachedResult);
                    if (resultType == AuthenticationResultType.Authenticated ||
                        resultType == AuthenticationResultType.SubscriptionPurchaseRequired)
                    {
                        // No new token is requested on this path, so the account keeps the token
                        // saved at sign-in.
                        _accountProvider.CurrentAccount.SelectedOrganization = org;
                    }
                    else // Something went wrong. Show dialog.
                    {
                        // Shows the cached message, title, button and URL through the notifier
                        // resolved from the SimpleIoc container.
                        await SimpleIoc.Default.GetInstance<ApiServiceCallFailedNotifier>().ShowServerApiErrorMessageDialogAsync(cachedResult);
                    }

                    // Clearing every IsDefault flag means this cached path cannot match again
                    // until a new sign-in marks a default.
                    for (int i = 0; i < _accountProvider.CurrentAccount.AvailableOrganizations.Length; i++)
                        _accountProvider.CurrentAccount.AvailableOrganizations[i].IsDefault = false;

                    // The flag is true for every result type except NotAuthenticated, including
                    // OrganizationSelectionRequired.
                    await _accountProvider.SaveAsync(_accountProvider.CurrentAccount, (resultType != AuthenticationResultType.NotAuthenticated));

                    return new OrganizationSelectionResult(resultType, cachedResult.Type.AsSubscriptionType());
                }
            }

            // Normal path: the API returns a token and subscription data for the requested
            // organization.
            var dto = await _api.SelectOrganizationAsync(organizationID);
            var authResultType = ResolveAuthenticationResult(dto);
            if (authResultType == AuthenticationResultType.Authenticated ||
                authResultType == AuthenticationResultType.SubscriptionPurchaseRequired)
            {
                App.Logger().Trace("Selecting organization");

                // Process the new organization ID and subscription state
                var selectedOrg = new Organization(dto.CustomerID, dto.OrganizationTitle, dto.OrganizationAvatarUrl, dto.OrgOwnerUserID);

                // If the selected org is different than the current account, purge data
                if (_accountProvider.CurrentAccount.SelectedOrganization != null &&
                    _accountProvider.CurrentAccount.SelectedOrganization.ID != selectedOrg.ID)
                    await PurgeDataAsync();

                // Subscription state is built from this response, so it reflects the newly
                // selected organization.
                var state = ChartBuilderAppSubscriptionState.FromResultDTO(dto);
                // No organization list is passed here, unlike CreateOrganizationAsync.
                await _accountProvider.UpdateOrganizationAsync(selectedOrg, dto.Token, dto.IsAdmin, dto.SiteID, dto.UserRole, state);
            }

            // Returned whatever the outcome, so callers get the subscription type even when
            // nothing was stored.
            var subscriptionType = dto.Type.AsSubscriptionType();

            return new OrganizationSelectionResult(authResultType, subscriptionType);
        }

        /// <summary>
        /// Retrieve a new authentication string and save it to the account
        /// </summary>
        public async Task<OrganizationSelectionResult> CreateOrganizationAsync()
        {
            ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.CreateOrganization);

            // Follows the API path of SelectOrganizationAsync without the cached shortcut, and
            // also stores the returned organization list.
            var dto = await _api.CreateNewOrganizationAsync();
            var authResultType = ResolveAuthenticationResult(dto);
            if (authResultType == AuthenticationResultType.Authenticated ||
                authResultType == AuthenticationResultType.SubscriptionPurchaseRequired)
            {
                App.Logger().Trace("Selecting organization");

                // Process the new organization ID and subscription state
                var selectedOrg = new Organization(dto.CustomerID, dto.OrganizationTitle, dto.OrganizationAvatarUrl, dto.OrgOwnerUserID);

                // If the selected org is different than the current account, purge data
                if (_accountProvider.CurrentAccount.SelectedOrganization != null &&
                    _accountProvider.CurrentAccount.SelectedOrganization.ID != selectedOrg.ID)
                    await PurgeDataAsync();

                var state = ChartBuilderAppSubscriptionState.FromResultDTO(dto);
                // A null list from the API becomes an empty list rather than null.
                var orgs = dto.Organizations == null ? new List<Organization>()
                                                     : dto.Organizations.Select(o => new Organization(o.CustomerID, o.Title, o.AvatarUrl, o.OwnerUserID)).ToList();

                await _accountProvider.UpdateOrganizationAsync(selectedOrg, dto.Token, dto.IsAdmin, dto.SiteID, dto.UserRole, state, orgs);
            }

            var subscriptionType = dto.Type.AsSubscriptionType();

            return new OrganizationSelectionResult(authResultType, subscriptionType);
        }

        /// <summary>
        /// Refresh the available organizations and save them to the account
        /// </summary>
        public async Task GetOrganizationsAsync()
        {
            // Re-queries the currently selected organization, so SelectedOrganization must be
            // non-null; only the organization list from the reply is kept, not its token or
            // subscription state.
            var dto = await _api.SelectOrganizationAsync(_accountProvider.CurrentAccount.SelectedOrganization.ID);
            var authResultType = ResolveAuthenticationResult(dto);
            if (authResultType == AuthenticationResultType.Authenticated ||
                authResultType == AuthenticationResultType.SubscriptionPurchaseRequired)
            {
                // Process the new organization ID and subscription state
                var orgs = dto.Organizations?.Select(o => new Organization(o.CustomerID, o.Title, o.AvatarUrl, o.OwnerUserID)).ToArray()
                           ?? new Organization[0];

                // Replaces the whole array with newly built Organization objects.
                _accountProvider.CurrentAccount.AvailableOrganizations = orgs;

                // Saved with false as the second argument regardless of which success type was
                // returned.
                await _accountProvider.SaveAsync(_accountProvider.CurrentAccount, false);
            }
        }

        public async Task LogOutAsync()
        {
            ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.Logout);
            
            // Purge and deletion are awaited first, so the message is sent only after local data
            // and the account are gone.
            await PurgeDataAsync();
            await _accountProvider.DeleteAsync();

            App.Messenger.Send<LoggedOutMessage>(new LoggedOutMessage());
        }

        public Task LogOutDeviceAsync()
        {
            // Only tells the server; the local account and data are left as they are, unlike
            // LogOutAsync.
            return _api.LogoutAsync();
        }

        /// <summary>
        /// Register an account using the given values
        /// </summary>
        public async Task<AuthenticationResult> RegisterAccountAsync(string firstName, string lastName, string email, string username, string password, string organization, bool isIndividual)
        {
            var deviceIdentifier = _accountProvider.DeviceIdentifier;

            ChartBuilderEvents.TrackAuthenticationAction(AuthenticationAction.Register);
            // Unlike sign-in, registration also sends the device platform and the individual flag.
            var apiResult = await _api.RegisterAccountAsync(firstName, lastName, email, username, password, organization, deviceIdentifier, isIndividual, App.Platform.DevicePlatform);

            return await ProcessAuthenticationResultAsync(apiResult, deviceIdentifier);
        }

        private async Task<AuthenticationResult> ProcessAuthenticationResultAsync(AuthenticationResultDTO resultDTO, string deviceIdentifier)
        {
            var resultType = ResolveAuthenticationResult(resultDTO);

            App.Logger().Trace($"Authentication completed: {resultType}");

            // A failed attempt deletes any stored account, and the result carries only the server
            // message with no account.
            if (resultType == AuthenticationResultType.NotAuthenticated)
            {
                await _accountProvider.DeleteAsync();
                return new AuthenticationResult(resultType, null, resultDTO.Message, null, ChartBuilderSubscriptionType.None);
            }

            // Grab the org if any
            var availableOrgs = resultDTO.Organizations == null ? new List<Organization>() :
                                resultDTO.Organizations.Select(o => new Organization(o.CustomerID, o.Title, o.AvatarUrl, o.OwnerUserID)).ToList();

            // Example: organizations with IDs 5, 7 and 9 plus CustomerID 7 mark index 1 as default
            // and cache its result; a single organization, or CustomerID 4, caches nothing.
            if (availableOrgs.Count > 1)
            {
                // Mark "default" org if there is one
                var orgIndex = availableOrgs.FindIndex(o => o.ID == resultDTO.CustomerID);
                if (orgIndex >= 0)
                {
                    availableOrgs[orgIndex].IsDefault = true;

                    // The default organization's own status fields replace Type, Message, title,
                    // button and URL, alongside copied account flags; no token is copied.
                    var defaultOrgResult = new AuthenticationResultDTO
                    {
                        // Store the authentication result type
                        Type = resultDTO.DefaultOrgResult,
                        Message = resultDTO.DefaultOrgMessage,
                        MessageTitle = resultDTO.DefaultOrgTitle,
                        Button = resultDTO.DefaultOrgButton,
                        Url = resultDTO.DefaultOrgUrl,
                        // Store required values
                        IsAdmin = resultDTO.IsAdmin,
                        IsIndividual = resultDTO.IsIndividual,
                        RoleID = resultDTO.RoleID,
                        CountryID = resultDTO.CountryID,
                        IsRestricted = resultDTO.IsRestricted,
                        OrgOwnerUserID = resultDTO.OrgOwnerUserID
                    };

                    // Expires an hour after sign-in, after which SelectOrganizationAsync always
                    // calls the API.
                    _cacheService.Set("DefaultOrgResult", defaultOrgResult, DateTimeOffset.Now.AddHours(1));
                }
            }

            // If this is the user's selected org, store subscription state
            var subscriptionState = ChartBuilderAppSubscriptionState.FromResultDTO(resultDTO);

            // The seventh constructor argument is null; the token and device identifier are taken
            // from this sign-in.
            var account = new Account(resultDTO.UserID,
                                       resultDTO.UserName,
                                       resultDTO.FirstName,
                                       resultDTO.LastName,
                                       resultDTO.UserAccessID,
                                       resultDTO.SiteID,
                                       null,
                                       resultDTO.UserAvatarUrl,
                                       resultDTO.Token,
                                       deviceIdentifier,
                                       resultDTO.OrgOwnerUserID,
                                       resultDTO.CountryID,
                                       resultDTO.IsRestricted,
                                       availableOrgs.ToArray(),
                                       resultDTO.IsIndividual,
                                       resultDTO.IsAdmin,
                                       resultDTO.IsInternalUser,
                                       resultDTO.UserRole,
                                       resultDTO.AllowPinnedSetlist,
                                       subscriptionState);

            // The message is empty here, whatever the server sent.
            var result = new AuthenticationResult(resultType,
                                                  account,
                                                  String.Empty,
                                                  availableOrgs,
                                                  resultDTO.Type.AsSubscriptionType());

            // Do NOT set the selected org if there is more than one org
            // This will be used to trigger the org selection chooser
            if (availableOrgs.Count <= 1)
            {
                // With exactly one organization it becomes selected; with none, one is built from
                // the result's own customer fields; with two or more, SelectedOrganization stays
                // unset.
                if (availableOrgs.Any())
                    result.Account.SelectedOrganization = availableOrgs.First();
                else
                    result.Account.SelectedOrganization = new Organization(resultDTO.CustomerID, resultDTO.OrganizationTitle, resultDTO.OrganizationAvatarUrl, resultDTO.OrgOwnerUserID);
            }

            try
            {
                // If saving throws, the error is only logged, the result is still returned, and
                // the analytics call below is skipped.
                await _accountProvider.SaveAsync(result.Account, result.IsAuthenticated);

                if (result.Account.IsInternalUser)
                {
                    // App Center Analytics is disabled for internal users
                    await App.Analytics.SetEnabledAsync(false);
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Exception occurred saving account");
            }

            return result;
        }

        private AuthenticationResultType ResolveAuthenticationResult(AuthenticationResultDTO apiResult)
        {
            // Authenticated and OrganizationSelectionRequired are tested first, so they win even
            // if IsInAppPurchaseRequiredResult would also return true; anything unmatched stays
            // NotAuthenticated.
            var resultType = AuthenticationResultType.NotAuthenticated;

            if (apiResult.Type == ApiResultType.Authenticated)
            {
                resultType = AuthenticationResultType.Authenticated;
            }
            else if (apiResult.Type == ApiResultType.OrganizationSelectionRequired)
            {
                resultType = AuthenticationResultType.OrganizationSelectionRequired;
            }
            else if (apiResult.IsInAppPurchaseRequiredResult())
            {
                resultType = AuthenticationResultType.SubscriptionPurchaseRequired;
            }

            return resultType;
        }

        private async Task PurgeDataAsync()
        {
            // Clears only a non-demo setlist: a demo setlist compares true and is kept, and a null
            // setlist gives null, which is not equal to false, so nothing changes.
            if (App.CurrentSetlist?.IsDemoSetlist == false)
                App.CurrentSetlist = null;

            // Offline data is purged after the setlist is cleared.
            await _repoService.PurgeOfflineDataAsync();
        }
    }
}
