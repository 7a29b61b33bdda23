/*
 * Drives the subscription purchase screen. InitializeAsync turns a cached list of required
 * subscription types into product entries, and SubscribeCommand then buys the one the user picked.
 * On iOS, any type other than ChartBuilderApp goes through the billing service via
 * PurchaseSubscriptionAsync. For the organization subscription, that method first makes sure the
 * user owns the selected organization. Other platforms, and ChartBuilderApp, open the account's
 * subscription web page instead. ActiveSubscription and SubscribeActionIsBusy expose the running
 * purchase to the view, and Dispose broadcasts that the page has closed.
 */
using static ChartBuilder.Core.App;
using ChartBuilder.Core.Analytics;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ChartBuilder.XForms.Navigation;

namespace ChartBuilder.XForms.ViewModels
{
    public class InAppPurchaseViewModel : FormsViewModel, IInAppPurchaseViewModel
    {
        /// <summary>
        /// Used for three things here: fetching iOS product info, running purchases, and showing
        /// the failed-verification notice.
        /// </summary>
        private readonly IChartBuilderBillingService _chartBuilderBillingService;
        private readonly IChartBuilderBillingProductInfoProvider _chartBuilderBillingProductInfoProvider;
        private readonly IAuthenticationService _authenticationService;

        private bool showSkipForNow;
        private ChartBuilderSubscriptionType activeSubscription;
        private List<ChartbuilderSubscriptionProduct> subscriptions;
        private bool subscribeActionIsBusy;

        public InAppPurchaseViewModel(IChartBuilderBillingService chartBuilderBillingService, IChartBuilderBillingProductInfoProvider chartBuilderBillingProductInfoProvider, IAuthenticationService authenticationService)
        {
            _chartBuilderBillingService = chartBuilderBillingService;
            _chartBuilderBillingProductInfoProvider = chartBuilderBillingProductInfoProvider;
            _authenticationService = authenticationService;

            // SubscribeCommand is enabled only while Subscriptions holds at least one product, as
            // decided by SubscribeCommandCanExecute.
            SubscribeCommand = new RelayCommand<ChartBuilderSubscriptionType>(Subscribe, SubscribeCommandCanExecute);
            CloseCommand = new RelayCommand(async () => await CloseAsync());
            TermsOfUseCommand = new RelayCommand(OpenTermsOfUse);
            PrivacyPolicyCommand = new RelayCommand(OpenPrivacyPolicy);
        }


        public ICommand SubscribeCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand TermsOfUseCommand { get; }

        public ICommand PrivacyPolicyCommand { get; }


        public bool ShowSkipForNow
        {
            get => showSkipForNow;
            private set
            {
                if (showSkipForNow == value)
                    return;

                showSkipForNow = value;
                RaisePropertyChanged(nameof(ShowSkipForNow));
            }
        }

        public ChartBuilderSubscriptionType ActiveSubscription
        {
            get => activeSubscription;
            private set
            {
                if (activeSubscription == value)
                    return;

                activeSubscription = value;
                RaisePropertyChanged(nameof(ActiveSubscription));
            }
        }


        public List<ChartbuilderSubscriptionProduct> Subscriptions
        {
            get => subscriptions;
            set
            {
                // List equality here is by reference, so assigning a new list with the same items
                // still notifies.
                if (Equals(subscriptions, value))
                    return;

                subscriptions = value;
                // The two derived properties have no backing fields, so they are notified
                // alongside Subscriptions whenever the list changes.
                RaisePropertyChanged(nameof(SubscriptionsShouldScroll));
                RaisePropertyChanged(nameof(FirstSubscription));
                RaisePropertyChanged(nameof(Subscriptions));
            }
        }

        public bool SubscribeActionIsBusy
        {
            get => subscribeActionIsBusy;
            set
            {
                if (subscribeActionIsBusy == value)
                    return;

                subscribeActionIsBusy = value;
                RaisePropertyChanged(nameof(SubscribeActionIsBusy));
            }
        }


        /// <summary>
        /// Because the comparison is lifted, a null list gives false and a one-item list gives
        /// false; two or more items give true.
        /// </summary>
        public bool SubscriptionsShouldScroll => Subscriptions?.Count > 1;

        public ChartbuilderSubscriptionProduct FirstSubscription => Subscriptions?.FirstOrDefault();


        #region Overrides

        /// <summary>
        /// Expects args to hold ShowSkipForNow as a bool string and NavigationCacheContextID naming
        /// a cached list of subscription types. A missing key throws from the dictionary indexer,
        /// and a non-bool value throws from bool.Parse.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            // With null or empty args nothing is loaded and base.InitializeAsync is not reached,
            // so Subscriptions stays null and the subscribe command stays disabled.
            if (args == null || args.Count == 0)
            {
                return;
            }

            ShowSkipForNow = bool.Parse(args["ShowSkipForNow"]);
            var navContextID = args["NavigationCacheContextID"];
            var requiredSusbcriptions = NavigationContextCache.GetItem<List<ChartBuilderSubscriptionType>>(navContextID);
            // This local shadows the field. The whole list is built first and assigned once below,
            // so the property notifications fire a single time.
            var subscriptions = new List<ChartbuilderSubscriptionProduct>();

            foreach (var subscription in requiredSusbcriptions)
            {
                ChartBuilderBillingProductInfo billingInfo = null;

                // Store product info is fetched only on iOS; on other platforms the provider
                // receives a null billing info.
                if (Device.IsiOS)
                {
                    billingInfo = await _chartBuilderBillingService.GetProductInfoAsync(subscription);
                }

                // IndexOf returns the first match, so for a list like [ChartPro, X] only ChartPro
                // is primary; a repeat of the first type would also count as primary.
                var isPrimarySubscription = requiredSusbcriptions.IndexOf(subscription) == 0;
                var subscriptionProduct = _chartBuilderBillingProductInfoProvider.GetSubscriptionProduct(subscription, billingInfo, isPrimarySubscription);

                subscriptions.Add(subscriptionProduct);
            }

            Subscriptions = subscriptions;

            await base.InitializeAsync(args);
        }

        #endregion


        #region Private Methods

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(false);
        }

        /// <summary>
        /// Receives the type bound to the tapped product and runs the whole flow inside
        /// RunIsBusyAction.
        /// </summary>
        private void Subscribe(ChartBuilderSubscriptionType subscription)
        {
            RunIsBusyAction(async () =>
            {
                // Set first, because both the ChartPro check and the web-link branch below read
                // ActiveSubscription.
                ActiveSubscription = subscription;

                // Only iOS buys in-app, and even there ChartBuilderApp falls to the web-page
                // branch.
                if (DeviceInfo.Platform == DevicePlatform.iOS && subscription != ChartBuilderSubscriptionType.ChartBuilderApp)
                {
                    SubscribeActionIsBusy = true;

                    var result = await PurchaseSubscriptionAsync(subscription);
                    if (result.IsSuccess)
                    {
                        // The purchase page is popped before the ChartPro welcome dialog is shown.
                        await CloseAsync();

                        if(ActiveSubscription == ChartBuilderSubscriptionType.ChartPro)
                        {
                            var welcomeDialogResult =  await UserNotifier.ShowOptionsDialogAsync(AppResources.ChartProWelcomeDetailText, AppResources.ChartProWelcomeTitleText, AppResources.LearnMoreText, AppResources.OKText);
                            // The dialog returns the text of the chosen button, which is why the
                            // result is compared with the LearnMoreText resource.
                            if(welcomeDialogResult == AppResources.LearnMoreText)
                            {
                                Core.App.Analytics.TrackEvent(ChartBuilderEvents.CHART_PRO_LEARN_MORE);
                                
                                await OpenWebLinkAsync(WebLinks.ResolveChartProWebLink(CurrentAccount));
                            }
                        }
                    }
                    else if (!result.VerificationSucceeded)
                    {
                        // A failed result whose VerificationSucceeded is true shows no message
                        // here.
                        await _chartBuilderBillingService.NotifyUserOfFailedVerificationAsync();
                    }

                    // Reached after both successful and failed purchase attempts, clearing the
                    // busy flag.
                    SubscribeActionIsBusy = false;
                }
                else
                {
                    // Resolves the account's page for the chosen type; a null or empty URL means
                    // nothing is opened or tracked.
                    var userSubscriptionUrl = WebLinks.ResolveUserSubscriptionWebLink(CurrentAccount, ActiveSubscription);

                    if (!string.IsNullOrEmpty(userSubscriptionUrl))
                    {
                        var success = await OpenWebLinkAsync(userSubscriptionUrl);
                        if (success)
                        {
                            // Tracked as a website-link purchase whenever the link opened; this
                            // does not confirm a completed purchase.
                            ChartBuilderEvents.TrackSubscriptionPurchase(subscription, AccountProvider.CurrentAccount?.UserID.ToString(), websiteLink: true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns either the billing service's result or a failed result from
        /// GetFailedPurchaseResult. The failed result is returned when the user cancels a dialog,
        /// or when switching or creating an organization does not end in Authenticated or
        /// SubscriptionPurchaseRequired.
        /// </summary>
        private async Task<BillingPurchaseResult> PurchaseSubscriptionAsync(ChartBuilderSubscriptionType subscription)
        {
            if (subscription == ChartBuilderSubscriptionType.ChartBuilderOrganizationSubscription)
            {
                var account = AccountProvider.CurrentAccount;

                // All three access flags being set means the account already has what this
                // subscription grants.
                if (account.SubscriptionState.HasAppAccess && account.SubscriptionState.HasContentAccess && account.SubscriptionState.HasRmixAccess)
                {
                    // this user is already subscribed! We cant sell them this subscription or we would create a duplicate subscription! T_T
                    var dialogResult = await UserNotifier.ShowOptionsDialogAsync(AppResources.AlreadySubscribedDetailText, AppResources.AlreadySubscribedTitleText, confirmText: AppResources.ContinueText, cancelText: AppResources.CancelText);

                    // Choosing Continue falls through to the ownership checks below, and the
                    // purchase can still go ahead.
                    if (dialogResult != AppResources.ContinueText)
                    {
                        return GetFailedPurchaseResult(); //this is not a failure, but that operation we are performing results in basically a redundant 
                                                            // operation. but to make this work in conjuction with the rest of the application, we need to return
                                                            // a failed purchase so that the rest of the workflow continues successfully!
                    }
                }

                // The organization subscription is bought directly only while the user owns the
                // currently selected organization.
                if (account.SelectedOrganization.OwnerUserID == account.UserID)
                {
                    return await _chartBuilderBillingService.PurchaseChartBuilderSubscriptionAsync(subscription);
                }

                // inform the user that the speecified organization needs to be selected / created!!!
                var ownedOrg = account.AvailableOrganizations.FirstOrDefault(a => a.OwnerUserID == account.UserID); //this person will own at least one org.
                // If no owned organization is found, the else branch offers to create one instead.
                if (ownedOrg != null)
                {
                    var message = string.Format(AppResources.SwitchOrganizationDetailText, ownedOrg.Title, AccountProvider.CurrentAccount.SelectedOrganization.Title);
                    var dialogResult = await UserNotifier.ShowOptionsDialogAsync(message, AppResources.SwitchOrganizationText, confirmText: AppResources.SwitchText, cancelText: AppResources.CancelText);

                    if (dialogResult == AppResources.SwitchText)
                    {
                        var orgSelectionResult = await _authenticationService.SelectOrganizationAsync(ownedOrg.ID);
                        // Either result type counts as usable; any other result falls through to
                        // the failed result at the end.
                        if (orgSelectionResult.AuthenticationResultType == AuthenticationResultType.Authenticated || orgSelectionResult.AuthenticationResultType == AuthenticationResultType.SubscriptionPurchaseRequired)
                        {
                            // LoggedInMessage is broadcast after the switch and before the
                            // purchase starts.
                            MessengerInstance.Send(new LoggedInMessage());
                            return await _chartBuilderBillingService.PurchaseChartBuilderSubscriptionAsync(subscription); // <-- one we are sure that the user is authenticated
                            // with the correct organization, we can return this value to the callee who will be well able to send the appropriate transaction receipts,
                            // or what not
                        }
                    }
                }
                else
                {
                    var message = string.Format(AppResources.CreateOrganizationDetailText, AccountProvider.CurrentAccount.SelectedOrganization.Title);
                    var dialogResult = await UserNotifier.ShowOptionsDialogAsync(message, AppResources.CreateOrganizationText, confirmText: AppResources.CreateText, cancelText: AppResources.CancelText);

                    if (dialogResult == AppResources.CreateText)
                    {
                        var orgCreationResult = await _authenticationService.CreateOrganizationAsync();
                        // Uses the same acceptance rule as the switch branch: Authenticated or
                        // SubscriptionPurchaseRequired.
                        if (orgCreationResult.AuthenticationResultType == AuthenticationResultType.Authenticated || orgCreationResult.AuthenticationResultType == AuthenticationResultType.SubscriptionPurchaseRequired)
                        {
                            MessengerInstance.Send(new LoggedInMessage());
                            return await _chartBuilderBillingService.PurchaseChartBuilderSubscriptionAsync(subscription); // <-- one we are sure that the user is authenticated
                            // with the correct organization, we can return this value to the callee who will be well able to send the appropriate transaction receipts,
                            // or what not
                        }
                    }
                }
            }
            else
            {
                // Every other subscription type is bought directly, with no account checks.
                return await _chartBuilderBillingService.PurchaseChartBuilderSubscriptionAsync(subscription);
            }

            // Reached when a switch or create dialog is cancelled, or its authentication result is
            // neither accepted type.
            return GetFailedPurchaseResult();
        }

        /// <summary>
        /// Builds a result marked failed with a fixed message; Subscribe then reads its IsSuccess
        /// and VerificationSucceeded.
        /// </summary>
        private BillingPurchaseResult GetFailedPurchaseResult()
        {
            var failedPurchaseResult = new BillingPurchaseResult();
            failedPurchaseResult.Fail("Purchase Failed");

            return failedPurchaseResult;
        }

        private void OpenTermsOfUse()
        {
            UserNotifier.OpenUrl(WebLinks.ResolveTermsWebLink(CurrentAccount));
        }

        private void OpenPrivacyPolicy()
        {
            UserNotifier.OpenUrl(WebLinks.ResolvePrivacyWebLink(CurrentAccount));
        }

        private bool SubscribeCommandCanExecute(ChartBuilderSubscriptionType arg)
        {
            // The argument is ignored, so every type is enabled as soon as at least one product is
            // loaded.
            return Subscriptions != null && Subscriptions.Count != 0;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Sent after base disposal, once per Dispose call.
            MessengerInstance.Send(new InAppPurchasePageClosedMessage());
        }

        #endregion
    }
}
