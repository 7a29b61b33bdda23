using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Messages;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.API;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;
using System.Threading;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Holds the signed-in account in memory, persists it through the account storage service, and
    /// derives authentication and subscription flags from it. InitializeAsync runs once, loading
    /// the device identifier and then the stored account, and SaveAsync and GetAsync trigger it if
    /// it has not run yet. A save replaces the stored record under one storage key and updates the
    /// cached account. It then broadcasts AuthenticationChangedMessage unless told not to, and sets
    /// the App Center user ID. DeleteAsync does the same with a null account, and the feature
    /// checks all go through HasAuthenticatedAccount, so an unauthenticated account reports no
    /// subscriptions.
    /// </summary>
    public sealed class AccountProvider : IAccountProvider
    {
        readonly IAccountStorageService _accountStorageService;
        readonly IAppCenterManager _appCenterManager;
        /// <summary>
        /// Set at the start of InitializeAsync, before any await, so the GetAsync call made during
        /// initialization sees it as true and does not re-enter InitializeAsync.
        /// </summary>
        bool _isInitialized;
        Domain.Account _currentAccount;
        /// <summary>
        /// Static, so one semaphore with a count of one is shared by every AccountProvider
        /// instance; it is not reentrant, so code already holding it must not go through the
        /// CurrentAccount property.
        /// </summary>
        private static readonly SemaphoreSlim _currentAccountMutex = new SemaphoreSlim(1, 1);

        public AccountProvider(IAccountStorageService accountStorageService, IAppCenterManager appCenterManager)
        {
            _accountStorageService = accountStorageService;
            _appCenterManager = appCenterManager;
        }

        /// <summary>
        /// Filled from storage during InitializeAsync and passed to the storage service when the
        /// account is read back; null until initialization reaches that step.
        /// </summary>
        public string DeviceIdentifier
        {
            get;
            private set;
        }

        public Account CurrentAccount 
        {
            get
            {
                // Acquiring and immediately releasing makes a read wait until any SaveAsync or
                // setter holding the semaphore has finished writing, without keeping the lock
                // while the caller uses the account.
                _currentAccountMutex.Wait();
                _currentAccountMutex.Release();
                return _currentAccount;
            }
            private set
            {
                _currentAccountMutex.Wait();
                _currentAccount = value;
                _currentAccountMutex.Release();
            }
        } 

        /// <summary>
        /// Built fresh on each read; with no current account it yields an empty token, CountryID 1
        /// and IsRestricted false.
        /// </summary>
        public TokenAccountAuthorization TokenAuth => new TokenAccountAuthorization
        {
            Token = CurrentAccount?.Token ?? "",
            CountryID = CurrentAccount?.CountryID ?? 1,
            IsRestricted = CurrentAccount?.IsRestricted ?? false
        };

        public bool IsAuthenticated
        {
            get { return HasAuthenticatedAccount(); }
        }

        public bool IsSubscribed
        {
            get { return HasDralalioSubscription();  }
        }

        public bool HasRehearsalMixSubscription
        {
            get { return CheckRehearsalMixSubscription(); }
        }

        public bool HasCloudSubscription
        {
            get { return CheckCloudSubscription(); }
        }

        public bool HasChurchStreamingLicenseSubscription
        {
            get { return CheckChurchStreamLicenseSubscription(); }
        }

        /// <summary>
        /// LazyInitialize runs before the semaphore is taken because initialization assigns
        /// CurrentAccount through its setter, which waits on the same semaphore and would block
        /// forever if the lock were already held here.
        /// </summary>
        public async Task SaveAsync(Account account, bool notifyAccountChange = true)
        {
            await LazyInitialize();

            App.Logger().Trace("Save account mutex wait");
            // The semaphore stays held across the awaited delete and storage save, so readers of
            // CurrentAccount block until the new account is in place.
            _currentAccountMutex.Wait();

            bool success = true;
            try
            {
                // Any existing record under the account key is removed first; failures there are
                // logged inside DeleteAccountAsync and do not stop the save.
                await DeleteAccountAsync();

                await _accountStorageService.SaveAsync(account);
                // The field is written directly because the semaphore is already held; the
                // property setter would wait on it again.
                _currentAccount = account;
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, $"Failed to save account for user [{account.UserID}]\n ");
                success = false;
            }
            finally
            {
                App.Logger().Trace("Save account mutex release");
                _currentAccountMutex.Release();
            }

            // On a failed save the cached account keeps its previous value, no change message is
            // sent and the App Center ID is not set.
            if(success)
            {
                if (notifyAccountChange)
                {
                    Messenger.Default.Send(new AuthenticationChangedMessage());
                }
                await _appCenterManager.SetAppCenterUserIDAsync();
            }
        }

        /// <summary>
        /// Mutates the cached account in place with the new organization, token, privileges and
        /// subscription, then saves it with change notification. It does nothing when no account is
        /// loaded and keeps the existing organization list when availableOrganizations is null.
        /// </summary>
        public async Task UpdateOrganizationAsync(Organization organization, string token, bool isAdmin, int siteID, UserRole userRole, ChartBuilderAppSubscriptionState subscriptionState, List<Organization> availableOrganizations = null)
        {
            App.Logger().Trace($"Updating account to organization {organization.ID}");
            if(CurrentAccount != null)
            {
                CurrentAccount.UpdateSiteID(siteID);
                CurrentAccount.UpdatePrivileges(isAdmin, userRole);
                CurrentAccount.SelectedOrganization = organization;
                CurrentAccount.UpdateToken(token);
                CurrentAccount.UpdateSubscription(subscriptionState);
                CurrentAccount.OrgOwnerUserID = organization.OwnerUserID;
                if (availableOrganizations != null)
                {
                    CurrentAccount.AvailableOrganizations = availableOrganizations.ToArray();
                }

                await SaveAsync(CurrentAccount);
            }
        }

        public async Task UpdateSubscriptionAsync(ChartBuilderAppSubscriptionState subscriptionState)
        {
            App.Logger().Trace("Updating account subscription [" + subscriptionState.ToString());
            if (CurrentAccount != null)
            {
                CurrentAccount.UpdateSubscription(subscriptionState);

                // Saved with notifyAccountChange false, so a subscription-only update sends no
                // AuthenticationChangedMessage, though the App Center user ID is still set.
                await SaveAsync(CurrentAccount, false);
            }
        }

        /// <summary>
        /// Unlike SaveAsync, it does not call LazyInitialize; it clears storage, clears the cached
        /// account and always broadcasts the change.
        /// </summary>
        public async Task DeleteAsync()
        {
            await DeleteAccountAsync();

            CurrentAccount = null;
            Messenger.Default.Send(new AuthenticationChangedMessage());
            await _appCenterManager.SetAppCenterUserIDAsync();

        }

        public async Task InitializeAsync()
        {
            if (_isInitialized)
                return;
            
            _isInitialized = true;

            //get unique identifier for persistance for installation
            await IntializeDeviceIdentifierAsync();

            var account = await GetAsync();
            this.CurrentAccount = account;
            // Sent even when no stored account was found, so listeners also learn of the
            // signed-out state at startup.
            Messenger.Default.Send(new AuthenticationChangedMessage());
            //we might have a current account in which case set the appcenter DI
            await _appCenterManager.SetAppCenterUserIDAsync();
        }

        async Task DeleteAccountAsync()
        {
            if (await _accountStorageService.ExistsAsync(AccountStorageKeys.ACCOUNT_SERVICE_ID))
            {
                App.Logger().Trace("Deleting account information");
                try
                {
                    await _accountStorageService.DeleteAsync(AccountStorageKeys.ACCOUNT_SERVICE_ID);
                }
                catch (Exception ex)
                {
                    App.Logger().Error(ex, "Error deleting account information");
                }
            }
        }

        async Task IntializeDeviceIdentifierAsync()
        {
            DeviceIdentifier = await _accountStorageService.GetDeviceIdentifierAsync();
        }

        /// <summary>
        /// Example: an account whose AvailableOrganizations is empty is authenticated outright; one
        /// with two available organizations is authenticated only once SelectedOrganization is set.
        /// </summary>
        bool HasAuthenticatedAccount()
        {
            if (CurrentAccount != null)
            {
                if(CurrentAccount.AvailableOrganizations.Length == 0) //Individual accounts will have no parent or available org - it is above current level
                {
                    return true;
                }
                else
                {
                    return CurrentAccount.SelectedOrganization != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Each of these checks returns false without reading SubscriptionState unless
        /// HasAuthenticatedAccount passes.
        /// </summary>
        bool HasDralalioSubscription()
        {
            if(HasAuthenticatedAccount())
            { 
                return CurrentAccount.SubscriptionState.IsActive;
            }
            return false;
        }

        bool CheckRehearsalMixSubscription()
        {
            if(HasAuthenticatedAccount())
            {
                return CurrentAccount.SubscriptionState.RehearsalMixIsActive;
            }
            return false;
        }

        bool CheckCloudSubscription()
        {
            if (HasAuthenticatedAccount())
            {
                return CurrentAccount.SubscriptionState.HasActiveCloudSubscription;
            }
            return false;
        }

        bool CheckChurchStreamLicenseSubscription()
        {
            if (HasAuthenticatedAccount())
            {
                return CurrentAccount.SubscriptionState.HasActiveChurchStreamingLicenseSubscription;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty list when not authenticated or when an individual subscription is
        /// already active. Example: a non-individual admin with content access but neither app nor
        /// Rmix access, not on ChartPro, with hideSPB false, builds Individual, ChartBuilderApp,
        /// RehearsalMix and then gets ChartPro inserted at the front, before the final RehearsalMix
        /// filter.
        /// </summary>
        public List<ChartBuilderSubscriptionType> GetSubscriptionsToOffer(bool hideSPB = false, bool hideRmix = false)
        {
            hideRmix = true;
            var subscriptionsToOffer = new List<ChartBuilderSubscriptionType>();
            if (!HasAuthenticatedAccount())
                return subscriptionsToOffer;

            //show all but active subscriptions
            if(CurrentAccount.SubscriptionState.HasActiveIndividualSubscription == false)
            {
                if(!hideSPB)
                    subscriptionsToOffer.Add(ChartBuilderSubscriptionType.Individual);

                //individual is free
                if(CurrentAccount.IsIndividual)
                {
                    // Individual accounts stop here, so at most the Individual option is offered
                    // to them.
                    return subscriptionsToOffer;
                }

                if(!CurrentAccount.IsIndividual)
                {
                    if(CurrentAccount.IsAdmin)
                    {
                        if (CurrentAccount.SubscriptionState.HasContentAccess)
                        {
                            if (CurrentAccount.SubscriptionState.HasAppAccess)
                            {
                                if(!CurrentAccount.SubscriptionState.HasRmixAccess)
                                    subscriptionsToOffer.Add(ChartBuilderSubscriptionType.RehearsalMix);
                            }
                            else if(CurrentAccount.SubscriptionState.HasRmixAccess)
                                subscriptionsToOffer.Add(ChartBuilderSubscriptionType.ChartBuilderApp);
                            else
                            {
                                subscriptionsToOffer.Add(ChartBuilderSubscriptionType.ChartBuilderApp);
                                subscriptionsToOffer.Add(ChartBuilderSubscriptionType.RehearsalMix);
                            }

                            //If org is Dralalio Ent or chart pro then don't allow chart pro upgrade, otherwise show
                            if(!CurrentAccount.SubscriptionState.IsDralalioChartPro)
                            {
                                subscriptionsToOffer.Insert(0, ChartBuilderSubscriptionType.ChartPro);
                            }
                        }
                        else
                        {
                            subscriptionsToOffer.Add(ChartBuilderSubscriptionType.ChartPro);
                            if(!CurrentAccount.SubscriptionState.HasRmixAccess)
                                subscriptionsToOffer.Add(ChartBuilderSubscriptionType.RehearsalMix);
                        }
                    }
                    else //not an admin
                    {
                        // Non-admins are offered only ChartBuilderApp, and only when they have
                        // content and Rmix access but no app access.
                        if(CurrentAccount.SubscriptionState.HasContentAccess)
                        { 
                            //non admin should never have SPB access
                            if(!CurrentAccount.SubscriptionState.HasAppAccess)
                            {
                                if(CurrentAccount.SubscriptionState.HasRmixAccess)
                                {
                                    subscriptionsToOffer.Add(ChartBuilderSubscriptionType.ChartBuilderApp);
                                }
                            }
                        }
                    }
                }
            }

           

            if(hideRmix)
            {
                if(subscriptionsToOffer.Contains(ChartBuilderSubscriptionType.RehearsalMix))
                {
                    subscriptionsToOffer.Remove(ChartBuilderSubscriptionType.RehearsalMix);
                }
            }

            return subscriptionsToOffer;
        }

        /// <summary>
        /// Used by the save and read paths so that callers who skip InitializeAsync still get the
        /// device identifier and stored account loaded first.
        /// </summary>
        async Task LazyInitialize()
        {
            if (!_isInitialized)
                await InitializeAsync();
        }

        async Task<Account> GetAsync()
        {
            await LazyInitialize();

            // Reads the stored account by key, supplying the device identifier obtained during
            // initialization.
            return await _accountStorageService.GetAsync(AccountStorageKeys.ACCOUNT_SERVICE_ID, DeviceIdentifier);
        }
    }
}
