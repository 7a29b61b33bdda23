/*
 * Builds and drives the account settings menu. A full list of menu entries is created once, and
 * again on locale change, then filtered into the bound MenuItems collection; each tapped entry is
 * dispatched by its option to navigation, a dialog, a web link or logout. Account-derived
 * properties are computed from AccountProvider on every read, so the view only updates when
 * RaisePropertyChanges runs: on initialization, on subscription changes and on locale changes. The
 * demo setlist flow has two steps: ShowDemoSetlistAsync shows an ad page and fetches the demo
 * setlist into _demoSetlistResult, and a later NavigateToDemoSetlistMessage reads that result to
 * open the setlist or show an error, closing the ad in both cases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using static ChartBuilder.Core.App;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;

namespace ChartBuilder.XForms.ViewModels
{
    public class AccountSettingsViewModel : FormsViewModel, IAccountSettingsViewModel
    {
        /// <summary>
        /// Backing field for MenuItems; holds only the visible entries and is replaced as a whole
        /// by AddMenuItems rather than edited in place.
        /// </summary>
        private ObservableCollection<AccountMenuItem> _visibleMenuItems;
        private readonly IAuthenticationService _authenticationService;
        private readonly IUserNotificationFlagService _flagService;
        private readonly IAccountRefreshService _accountRefreshService;
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly ISetlistService _setlistService;
        /// <summary>
        /// Every entry, hidden ones included; MenuItems is filtered from this list, and it is
        /// replaced when the locale changes.
        /// </summary>
        private List<FormsAccountMenuItem> _menuItems;
        /// <summary>
        /// Written by ShowDemoSetlistAsync and read by HandleNavigateToDemoSetlistMessage; while it
        /// is still null, that handler takes the error path.
        /// </summary>
        private SetlistResult _demoSetlistResult;
        /// <summary>
        /// Loaded in InitializeAsync. When true, the DemoMode entry loses its recommended badge and
        /// the demo opens directly, with no ad step.
        /// </summary>
        private bool _hasShownDemoSetlist = false;

        public AccountSettingsViewModel(IAuthenticationService authenticationService, IUserNotificationFlagService flagService, IAccountRefreshService accountRefreshService, ISystemInfoProvider systemInfoProvider, ISetlistService setlistService)
        {
            _authenticationService = authenticationService;
            _flagService = flagService;
            _accountRefreshService = accountRefreshService;
            _systemInfoProvider = systemInfoProvider;
            _setlistService = setlistService;

            // The menu must exist before InitializeState or any message handler runs, because they
            // all read _menuItems.
            CreateMenuItems();

            AccountMenuActionCommand = new RelayCommand<AccountMenuItem>(async (menuItem) => await AccountMenuActionAsync(menuItem));
            OpenSubscriptionsCommand = new RelayCommand(OpenSubscriptions);
            OpenPrivacyPolicyCommand = new RelayCommand(async () => await OpenPrivacyPolicyAsync());
            OpenTermsofUseCommand = new RelayCommand(async () => await OpenTermsofUseAsync());
            AddDiagnosticsToClipboardCommand = new RelayCommand(AddDiagnosticsToClipboard);

            // These registrations keep the screen in step with app-wide events after construction.
            // A locale change rebuilds the menu so its titles use the new resource strings.
            MessengerInstance.Register<SubscriptionStateUpdatedMessage>(this, HandleSubscriptionStateUpdatedMessage);
            MessengerInstance.Register<LocaleChangedMessage>(this, HandleLocaleChangedMessage);
            MessengerInstance.Register<NavigateToDemoSetlistMessage>(this, HandleNavigateToDemoSetlistMessage);
        }

        /// <summary>
        /// The AccountMenuItem selected action to execute.
        /// </summary>
        public ICommand AccountMenuActionCommand { get; }
        /// <summary>
        /// Command for performing subscribe action, when the subscribe banner is tapped
        /// </summary>
        public ICommand OpenSubscriptionsCommand { get; }
        /// <summary>
        /// Tos terms of use Command
        /// </summary>
        public ICommand OpenTermsofUseCommand { get; }
        /// <summary>
        /// Open the website and view the privacy policy
        /// </summary>
        public ICommand OpenPrivacyPolicyCommand { get; }
        /// <summary>
        /// Copy diagnostics to device clipboard
        /// </summary>
        public ICommand AddDiagnosticsToClipboardCommand { get; }

        /// <summary>
        /// Also reused by the CreateAccount menu option, which calls Execute(null) on it.
        /// </summary>
        public ICommand ShowSignUpCommand { get; } = new RelayCommand(async () => await FormsApp.Navigation.NavigateToAsync("///register"));

        /// <summary>
        /// The menu item collection
        /// </summary>
        public ObservableCollection<AccountMenuItem> MenuItems
        {
            get => _visibleMenuItems;
            private set
            {
                // Because this is an equality check, assigning the same instance raises no
                // notification. AddMenuItems always passes a new collection, so every rebuild
                // notifies.
                if (Equals(_visibleMenuItems, value)) return;
                _visibleMenuItems = value;
                RaisePropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// the copy right text (year)
        /// </summary>
        public string CopyrightText => string.Format(AppResources.CopyrightText, DateTime.Now.SafeToString("yyyy"));

        /// <summary>
        /// Gets the app version.
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion => ResolveAppVersion();

        /// <summary>
        /// user avatar url
        /// </summary>
        public string AvatarUrl => AccountProvider.CurrentAccount?.AvatarUrl;

        /// <summary>
        /// user full name
        /// </summary>
        public string FullName => AccountProvider.CurrentAccount == null ? null : $"{AccountProvider.CurrentAccount.FirstName} {AccountProvider.CurrentAccount.LastName}";

        /// <summary>
        /// The role name.
        /// </summary>
        public string RoleName => AccountProvider.CurrentAccount == null ? null : AccountProvider.CurrentAccount.UserRole.ToTranslatedText() ?? "";

        /// <summary>
        /// current organization name
        /// </summary>
        public string SelectedOrganizationTitle => AccountProvider.CurrentAccount?.SelectedOrganization?.Title;

        /// <summary>
        /// do we show the banner
        /// </summary>
        public bool ShowSubscribeBanner => Connectivity.IsConnected && AccountProvider.IsAuthenticated && !AccountProvider.CurrentAccount.SubscriptionState.HasContentAccess;

        /// <summary>
        /// State is applied twice: first from the cached account so the screen fills at once, then
        /// again after RefreshAsync so menu visibility and profile fields reflect the refreshed
        /// account.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            // This has to be read before InitializeState, which sets ShowRecommended from it.
            _hasShownDemoSetlist = await _flagService.HasShownNotificationAsync(UserNotification.DemoSetlist);

            InitializeState();

            await _accountRefreshService.RefreshAsync();

            InitializeState();

            await base.InitializeAsync(args);
        }

        /// <summary>
        /// Reapplies the demo badge, refilters the visible items and re-notifies the computed
        /// profile properties. It is called whenever account data or the menu list changes.
        /// </summary>
        private void InitializeState()
        {
            // FirstOrDefault with a null check means a list without a DemoMode entry is simply
            // skipped.
            var demoSetlistItem = _menuItems.FirstOrDefault(m => m.Option == AccountMenuOption.DemoMode);

            if (demoSetlistItem != null)
            {
                demoSetlistItem.ShowRecommended = !_hasShownDemoSetlist;
            }

            UpdateMenuItemVisbility();
            RaisePropertyChanges();
        }

        /// <summary>
        /// The dialog runs inside RunIsBusyTaskAsync, so the busy state covers both the prompt and
        /// the logout. Logout happens only when the returned choice equals the log-out button text;
        /// Cancel or any other result does nothing.
        /// </summary>
        private async Task LogoutAsync()
        {
            await RunIsBusyTaskAsync(async () =>
            {
                var dialogResult = await UserNotifier.ShowOptionsDialogAsync(AppResources.LogOutMessageText, AppResources.LogOutMessageTitleText, AppResources.LogOutText, "Cancel");

                if (dialogResult == AppResources.LogOutText)
                {
                    await _authenticationService.LogOutDeviceAsync();
                }
            });
        }

        private async Task AccountMenuActionAsync(AccountMenuItem accountMenuItem)
        {
            // The menu item's Option selects the action; an option with no case here is ignored.
            switch (accountMenuItem.Option)
            {
                case AccountMenuOption.Logout:
                    await LogoutAsync();
                    break;
                case AccountMenuOption.CreateAccount:
                    ShowSignUpCommand.Execute(null);
                    break;
                case AccountMenuOption.SwitchOrganizations:
                    await ShowOrgSelectionAsync();
                    break;
                case AccountMenuOption.AppThemeSettings:
                    await FormsApp.Navigation.NavigateToAsync("appTheme", null);
                    break;
                case AccountMenuOption.PlaybackSync:
                    await FormsApp.Navigation.NavigateToAsync("playbackSync");
                    break;
                case AccountMenuOption.UserGuide:
                    await OpenWebLinkAsync(AppResources.UserGuideLink);
                    break;
                case AccountMenuOption.HelpAndSupport:
                    await ShowHelpAndSupportAsync();
                    break;
                case AccountMenuOption.DemoMode:
                    await ShowDemoSetlistAsync();
                    break;
                case AccountMenuOption.NavigationDevices:
                    await FormsApp.Navigation.NavigateToAsync("externalController");
                    break;
                case AccountMenuOption.Subscriptions:
                    OpenSubscriptions();
                    break;
                case AccountMenuOption.About:
                    await FormsApp.Navigation.NavigateToAsync("about");
                    break;
                case AccountMenuOption.DeveloperTools:
                    await FormsApp.Navigation.NavigateToAsync("developerTools");
                    break;
            }
        }

        private async Task ShowDemoSetlistAsync()
        {
            // Because && binds tighter than ||, the iOS check is a single group. The setlist opens
            // directly if the demo has been shown before, or on iOS with a major version below 10;
            // for example, a first-time user on iOS 9 skips both the connectivity check and the
            // ad.
            if (_hasShownDemoSetlist || DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major < 10)
            {
                App.Messenger.Send(new SetlistOpenRequestMessage(0, 0, null, 0, false, true, true, true));
            }
            else if (!_hasShownDemoSetlist && !Connectivity.IsConnected)
            {
                // A first demo needs the network to fetch the demo setlist, so when offline only a
                // dialog is shown.
                await UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.InternetRequiredTitleText, "OK");
            }
            else
            {
                // The ad is shown first and the result is stored for later. The setlist itself
                // opens only when NavigateToDemoSetlistMessage arrives and finds a successful
                // result.
                await AdsPage.ShowDemoModeAsync();
                _demoSetlistResult = await _setlistService.GetDemoSetlistAsync(CurrentAccount.SiteID);
            }
        }

        private async Task ShowOrgSelectionAsync()
        {
            // Switching organizations needs a connection; when offline, a dialog is shown and no
            // navigation happens.
            if (!Connectivity.IsConnected)
            {
                await UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineSwitchOrganizationMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            await FormsApp.Navigation.NavigateToAsync("organizationSelection", null, true);
        }

        private async Task ShowHelpAndSupportAsync()
        {
            if (!Connectivity.IsConnected)
            {
                await UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineSupportMessageText, "OK");
                return;
            }

            // Opens the support page on the general issue; the args are converted to navigation
            // key/value pairs.
            var args = new HelpAndSupportPageNavigationArgs(HelpAndSupportIssue.General);
            await FormsApp.Navigation.NavigateToAsync("helpAndSupport", args.ToNavigationArgs(), true);
        }

        private void UpdateMenuItemVisbility()
        {
            foreach (var item in _menuItems)
            {
                // When there is no current account, the item is told the user is not internal.
                item.UpdateVisibility(AccountProvider.CurrentAccount?.IsInternalUser ?? false);
            }

            // Refiltering must follow the visibility updates so MenuItems picks up the new
            // IsHidden values.
            AddMenuItems();
        }

        private void CreateMenuItems()
        {
            // Starting from a new list drops any earlier ShowRecommended state, which is why the
            // locale handler runs InitializeState afterwards.
            _menuItems = new List<FormsAccountMenuItem>();

            _menuItems.Add(new FormsAccountMenuItem(AppResources.SwitchOrganizationsText, AccountMenuOption.SwitchOrganizations, resourceImage: "res:organization.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.SubscriptionsText, AccountMenuOption.Subscriptions, resourceImage: "res:subscriptions.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.ThemeText, AccountMenuOption.AppThemeSettings, resourceImage: "res:theme.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.PlaybackSyncText, AccountMenuOption.PlaybackSync, resourceImage: "res:playbackSync.svg"));

            // The order of Add calls is the display order. The navigation devices entry exists
            // only when running on iOS.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                _menuItems.Add(new FormsAccountMenuItem(AppResources.NavigationDevicesMenuOptionText, AccountMenuOption.NavigationDevices, resourceImage: "res:externalController.svg"));
            }

            _menuItems.Add(new FormsAccountMenuItem(AppResources.DemoModeText, AccountMenuOption.DemoMode, resourceImage: "res:openSetlist.svg", showRecommended: true));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.UserGuideText, AccountMenuOption.UserGuide, resourceImage: "res:userGuide.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.HelpAndSupportText, AccountMenuOption.HelpAndSupport, resourceImage: "res:support.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.AboutText, AccountMenuOption.About, resourceImage: "res:info.svg"));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.DeveloperToolsText, AccountMenuOption.DeveloperTools, resourceImage: "res:developerTools.svg", isInternalQaOnly: true));
            _menuItems.Add(new FormsAccountMenuItem(AppResources.LogOutText, AccountMenuOption.Logout));
        }

        /// <summary>
        /// Copies the non-hidden entries, in list order, into a new collection so the MenuItems
        /// setter sees a new reference and notifies.
        /// </summary>
        private void AddMenuItems()
        {
            var menuItems = new ObservableCollection<AccountMenuItem>();

            foreach (var menu in _menuItems)
            {
                if (!menu.IsHidden)
                {
                    menuItems.Add(menu);
                }
            }

            MenuItems = menuItems;
        }

        private void HandleSubscriptionStateUpdatedMessage(SubscriptionStateUpdatedMessage message)
        {
            // The subscription state feeds ShowSubscribeBanner, so the bindings are told to
            // re-read it.
            RaisePropertyChanges();
        }

        /// <summary>
        /// These properties have no backing fields and are computed from AccountProvider on each
        /// read, so this is the only way bindings learn they changed.
        /// </summary>
        private void RaisePropertyChanges()
        {
            RaisePropertyChanged(nameof(SelectedOrganizationTitle));
            RaisePropertyChanged(nameof(ShowSubscribeBanner));
            RaisePropertyChanged(nameof(AvatarUrl));
            RaisePropertyChanged(nameof(FullName));
            RaisePropertyChanged(nameof(RoleName));
            RaisePropertyChanged(nameof(SelectedOrganizationTitle));
        }

        private async Task OpenTermsofUseAsync()
        {
            var link = WebLinks.ResolveTermsWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }

        private async Task OpenPrivacyPolicyAsync()
        {
            var link = WebLinks.ResolvePrivacyWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }

        private void OpenSubscriptions()
        {
            // The analytics event is recorded with the account menu as its source before
            // navigating, for both the banner command and the menu entry.
            ChartBuilderEvents.TrackOpenSubscriptionPage(OpenSubscriptionPageEventSource.AccountMenu);

            FormsApp.Navigation.NavigateToAsync("subscriptions");
        }

        private async void AddDiagnosticsToClipboard()
        {
            // The clipboard and the app state provider are resolved from the IoC container on each
            // call rather than injected.
            var clipboard = SimpleIoc.Default.GetInstance<IClipboard>();
            var appStateProvider = SimpleIoc.Default.GetInstance<IApplicationStateProvider>();
            var appState = await appStateProvider.FetchAsync();

            clipboard.SetText(appState.AsContextString(false));
        }

        private string ResolveAppVersion()
        {
            var systemInfoProvider = SimpleIoc.Default.GetInstance<ISystemInfoProvider>();

            // For example, ApplicationVersion 2.3.1 and Build 456 give "2.3.1 (#456)".
            return $"{systemInfoProvider.DeviceInfo.ApplicationVersion} (#{systemInfoProvider.TokenSystemInfo.Build})";
        }

        private void HandleLocaleChangedMessage(LocaleChangedMessage message)
        {
            // The menu is rebuilt first so titles use the new locale. InitializeState then
            // restores the demo badge and visibility and publishes the new MenuItems.
            CreateMenuItems();
            InitializeState();
        }

        private async void HandleNavigateToDemoSetlistMessage(NavigateToDemoSetlistMessage message)
        {
            // On success the ad closes before the setlist open request is sent. On failure the
            // awaited error dialog comes first and the ad closes after it, so the ad is closed on
            // both paths.
            if (_demoSetlistResult != null && _demoSetlistResult.IsSuccess)
            {
                App.Messenger.Send(new CloseAdMessage());

                App.Messenger.Send(new SetlistOpenRequestMessage(0, 0, null, 0, false, true, true, true));
            }
            else
            {
                await UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, "OK");

                App.Messenger.Send(new CloseAdMessage());
            }
        }
    }
}
