/*
 * Shows the app's subscription products split into active and inactive lists and lets the user
 * restore purchases, buy or manage a subscription, or open the terms and privacy pages. The
 * constructor fixes the candidate subscription types and adds the church streaming license only
 * for accounts whose SiteID is 1 or 3. RefreshSubscriptionsAsync refreshes the account first. It
 * then builds one product per candidate type from the billing service's product info and the
 * account's subscription state, and swaps both bound collections on the main thread.
 * InitializeAsync and the restore flow both end in this refresh, each inside RunIsBusyTaskAsync.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Services;
using static ChartBuilder.Core.Constants;
using Plugin.InAppBilling;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.XForms.ViewModels
{
    public class SubscriptionsViewModel : FormsViewModel, ISubscriptionsViewModel
    {
        #region Variables

        private ObservableCollection<ChartbuilderSubscriptionProduct> activeSubscriptions;
        private ObservableCollection<ChartbuilderSubscriptionProduct> inactiveSubscriptions;
        private IAccountRefreshService _subscriptionRefreshService;
        private readonly IChartBuilderBillingService _chartBuilderBillingService;
        private readonly IChartBuilderBillingProductInfoProvider _chartBuilderBillingProductInfoProvider;
        /// <summary>
        /// Ordered candidate types; RefreshSubscriptionsAsync walks them in this order, so it also
        /// sets the order of items in both lists.
        /// </summary>
        private List<Core.Enum.ChartBuilderSubscriptionType> _possibleSubscriptionTypes;
        

        /// <summary>
        /// Holds every product built in the last refresh, including inactive deprecated ones that
        /// neither visible list shows. Types skipped on iOS are not included, and the list is
        /// cleared and refilled on each refresh.
        /// </summary>
        private List<ChartbuilderSubscriptionProduct> _subscriptions;
        #endregion

        #region Ctor
        public SubscriptionsViewModel(
            IAccountRefreshService subscriptionRefreshService, 
            IChartBuilderBillingProductInfoProvider chartBuilderBillingProductInfoProvider, 
            IChartBuilderBillingService chartBuilderBillingService)
        {
            _subscriptions = new List<ChartbuilderSubscriptionProduct>();

            _subscriptionRefreshService = subscriptionRefreshService;
            _chartBuilderBillingService = chartBuilderBillingService;
            _chartBuilderBillingProductInfoProvider = chartBuilderBillingProductInfoProvider;

            OpenPrivacyPolicyCommand = new RelayCommand(async () => await OpenPrivacyPolicyAsync());
            OpenTermsOfUseCommand = new RelayCommand(async () => await OpenTermsOfUseAsync());
            RestorePurchasesCommand = new RelayCommand(async () => await RestorePurchasesAsync());
            SubscriptionActionCommand = new RelayCommand<ChartbuilderSubscriptionProduct>(async (ChartbuilderSubscriptionProduct p) => await OnSubscriptionActionAsync(p));

            ActiveSubscriptions = new ObservableCollection<ChartbuilderSubscriptionProduct>();
            InactiveSubscriptions = new ObservableCollection<ChartbuilderSubscriptionProduct>();

            _possibleSubscriptionTypes = new List<Core.Enum.ChartBuilderSubscriptionType>
            {
                Core.Enum.ChartBuilderSubscriptionType.ChartPro,
                Core.Enum.ChartBuilderSubscriptionType.ChartBuilderApp,
                Core.Enum.ChartBuilderSubscriptionType.Individual,
                Core.Enum.ChartBuilderSubscriptionType.RehearsalMix,
                Core.Enum.ChartBuilderSubscriptionType.DralalioContent,
            };

            // A current account is required at construction, since SiteID is read directly; the
            // streaming license is a candidate only when SiteID is 1 or 3.
            if (AccountProvider.CurrentAccount.SiteID == 1 || AccountProvider.CurrentAccount.SiteID == 3)
            {
                _possibleSubscriptionTypes.Add(Core.Enum.ChartBuilderSubscriptionType.ChurchStreamingLicense);
            }
        }
        #endregion

        #region Commands

        public ICommand OpenTermsOfUseCommand {get;}

        public ICommand OpenPrivacyPolicyCommand {get;}

        public ICommand RestorePurchasesCommand {get;}

        public ICommand SubscriptionActionCommand {get;}

        #endregion

        #region Properties
        public ObservableCollection<ChartbuilderSubscriptionProduct> ActiveSubscriptions
        {
            get => activeSubscriptions;
            set
            {
                if (object.Equals(activeSubscriptions, value))
                    return;
                activeSubscriptions = value;

                // HasActiveSubscriptions is computed from this collection, so its change is raised
                // together with it.
                RaisePropertyChanged(nameof(HasActiveSubscriptions));
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<ChartbuilderSubscriptionProduct> InactiveSubscriptions
        {
            get => inactiveSubscriptions;
            set
            {
                if (object.Equals(inactiveSubscriptions, value))
                    return;
                inactiveSubscriptions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reads Count of the current collection, so bindings see a new value only when a property
        /// change is raised for it; items added to the collection later raise nothing for this
        /// property.
        /// </summary>
        public bool HasActiveSubscriptions => ActiveSubscriptions.Count > 0;
        #endregion

        #region Methods
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            // The refresh runs inside the busy wrapper; args are not used.
            await RunIsBusyTaskAsync(async () =>
            {
                await RefreshSubscriptionsAsync();
            }, null);
        }

        private async Task OpenTermsOfUseAsync()
        {
            // The terms and privacy links are both resolved from the current account.
            string link = WebLinks.ResolveTermsWebLink(CurrentAccount);

            await OpenWebLinkAsync(link);
        }

        private async Task OpenPrivacyPolicyAsync()
        {
            string link = WebLinks.ResolvePrivacyWebLink(CurrentAccount);

            await OpenWebLinkAsync(link);
        }

        private async Task RestorePurchasesAsync()
        {
            // When offline, the user gets a notice, and nothing is tracked or restored.
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText);
                return;
            }

            App.Analytics.TrackEvent("RestoreAppPurchases");

            await RunIsBusyTaskAsync(async () =>
            {
                BillingPurchasesConfirmationResult restorePurchasesResult = await _chartBuilderBillingService.RestoreSubscriptionPurchasesAsync();

                // A failed verification notifies the user and returns before the refresh, so the
                // lists keep their previous state.
                if (!restorePurchasesResult.VerificationSucceeded)
                {
                    await _chartBuilderBillingService.NotifyUserOfFailedVerificationAsync();
                    return;
                }

                //if no failure from the IAP purchase restore, and there are existing purchases then confirm they are activated
                if (restorePurchasesResult.IsSuccess &&
                    restorePurchasesResult.Payload != null &&
                    restorePurchasesResult.Payload.Any())
                {
                    // This message is shown only when the restore succeeded and returned at least
                    // one purchase; a null or empty payload counts as nothing found.
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ContentNowAvailableText, AppResources.SubscriptionsRestoredText);
                }
                else
                {
                    //Notify user that no restorable purchases were found, and prompt option to open new subscription page
                    string result = await App.UserNotifier.ShowOptionsDialogAsync(AppResources.NoSubscriptionsFoundDetailText, AppResources.NoSubscriptionsFoundText, AppResources.DismissText, AppResources.BillingButtonText);
                    // The dialog returns the text of the chosen button, so only the billing button
                    // opens the in-app purchase screen; dismissing does nothing more.
                    if (result == AppResources.BillingButtonText)
                    {
                        App.ShowInAppPurchase();
                    }
                }
                // This runs after whichever dialog was shown, found or not, so the lists reflect
                // the account as it stands after the restore attempt.
                await RefreshSubscriptionsAsync();
            }, null);
        }

        private async Task RefreshSubscriptionsAsync()
        {
            //refresh the latest account before proceeding otherwise the lists are showing incorrect state
            await _subscriptionRefreshService.RefreshAsync();

            // Only this backing list is cleared now; the bound collections are left alone until
            // the main-thread swap, so the UI keeps the old lists while product info loads.
            _subscriptions.Clear();

            List<ChartbuilderSubscriptionProduct> activeSubscriptions = new List<ChartbuilderSubscriptionProduct>();
            List<ChartbuilderSubscriptionProduct> inactiveSubscriptions = new List<ChartbuilderSubscriptionProduct>();

            foreach (Core.Enum.ChartBuilderSubscriptionType subscriptionType in _possibleSubscriptionTypes)
            {
                // Product info is fetched one type at a time, and each call is awaited before the
                // next.
                ChartBuilderBillingProductInfo billingInfo = await _chartBuilderBillingService.GetProductInfoAsync(subscriptionType);

                ChartbuilderSubscriptionProduct subscriptionProduct = _chartBuilderBillingProductInfoProvider.GetSubscriptionProduct(subscriptionType, billingInfo);
                //Content and ongoing subscriptions are not currently supported on iOS
                if (Device.IsiOS && 
                    (subscriptionProduct.SubscriptionType == Core.Enum.ChartBuilderSubscriptionType.DralalioContent || 
                    subscriptionProduct.SubscriptionType == Core.Enum.ChartBuilderSubscriptionType.ChurchStreamingLicense))
                    continue;

                // Without a current account, the product keeps the IsActive and SubscriptionSource
                // values that GetSubscriptionProduct returned.
                if (AccountProvider.CurrentAccount != null)
                {
                    subscriptionProduct.IsActive = AccountProvider.CurrentAccount.SubscriptionState.HasActiveSubscription(subscriptionType);
                    // The product's own source is passed in along with the type, and the resolved
                    // value replaces it.
                    subscriptionProduct.SubscriptionSource = AccountProvider.CurrentAccount.SubscriptionState.ResolveSubscriptionSource(subscriptionType, subscriptionProduct.SubscriptionSource);
                }
                    
                _subscriptions.Add(subscriptionProduct);

                // An active product is always listed, even if deprecated. An inactive deprecated
                // product is kept only in _subscriptions, so it appears in neither visible list,
                // while an inactive current one goes under inactive.
                if (subscriptionProduct.IsActive)
                {
                    activeSubscriptions.Add(subscriptionProduct);
                }
                else if (!subscriptionProduct.IsDeprecated)
                {
                    inactiveSubscriptions.Add(subscriptionProduct);
                }
            }

            // Both collections are replaced rather than edited, on the main thread because they
            // are bound to the UI. HasActiveSubscriptions is raised once more after both are set.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActiveSubscriptions = new ObservableCollection<ChartbuilderSubscriptionProduct>(activeSubscriptions);
                InactiveSubscriptions = new ObservableCollection<ChartbuilderSubscriptionProduct>(inactiveSubscriptions);

                RaisePropertyChanged(nameof(HasActiveSubscriptions));
            });
        }

        private async Task OnSubscriptionActionAsync(ChartbuilderSubscriptionProduct subscriptionProduct)
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText);
                return;
            }

            // Active products lead to a management page and the method returns; inactive ones fall
            // through to purchase.
            if (subscriptionProduct.IsActive)
            {
                // Store-sourced subscriptions open the platform store's own subscription page,
                // chosen by the runtime platform.
                if (subscriptionProduct.SubscriptionSource == Core.Enum.SubscriptionSource.AppStore)
                {
                    string appStoreLink = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? "https://apps.apple.com/account/subscriptions" : "https://play.google.com/store/account/subscriptions";

                    App.UserNotifier.OpenUrl(appStoreLink);
                }
                else
                {
                    // Other sources are managed through a web link, but on iOS this branch does
                    // nothing.
                    if(Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS)
                    {
                        string link = WebLinks.ResolveManageSubscriptionsWebLink(CurrentAccount);

                        App.UserNotifier.OpenUrl(link);
                    }
                }
                return;
            }

            // Store-sourced products are bought in the app; all others open the product's pricing
            // web link.
            if(subscriptionProduct.SubscriptionSource == Core.Enum.SubscriptionSource.AppStore)
            {
                App.ShowInAppPurchase();
            }
            else
            {
                App.UserNotifier.OpenUrl(subscriptionProduct.PricingWebLink);
            }
            return;
        }

        #endregion
    }
}
