using System;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Subscriptions, playback sync, external controllers, help, demo mode and deep links, done as a user reaches them.</summary>
    [Collection("App")]
    public class MiscJobsTests : IDisposable
    {
        public MiscJobsTests() => AppFixture.Reset();

        static Page Show() => AppFixture.OnMainThread(() =>
        {
            HostPlatform.Loop.Settle();
            return AppFixture.Present();
        });

        static Task Run(Func<Task> work) => AppFixture.Run(async () => { await work(); return 0; });

        static async Task<Page> GoAsync(string route, bool modal = false)
        {
            await Run(() => FormsApp.Navigation.NavigateToAsync(route, null, modal));
            return Show();
        }

        static async Task<T> UntilAsync<T>(Func<T> value, Func<T, bool> done, int seconds = 10)
        {
            var result = AppFixture.OnMainThread(value);
            for (var i = 0; i < seconds * 10 && !done(result); i++)
            {
                await Task.Delay(100);
                result = AppFixture.OnMainThread(() => { HostPlatform.Loop.Settle(50, 0, 500); return value(); });
            }
            return result;
        }

        static Page Top => Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage;

        static Page Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        static string Location => AppFixture.OnMainThread(() => Shell.Current.CurrentState.Location.OriginalString);

        /// <summary>Leaves no device connected, popup, modal or pushed page open for the next test.</summary>
        public void Dispose()
        {
            Get<IPlaybackSyncService>().Disconnect();
            Run(async () =>
            {
                await PopupNavigation.Instance.PopAllAsync();
                while (Shell.Current.Navigation.ModalStack.Count > 0)
                    await Shell.Current.Navigation.PopModalAsync(false);
                // pushed pages are closed as the back button does, so the shell disposes each
                while (Shell.Current.Navigation.NavigationStack.Count > 1)
                    await Shell.Current.Navigation.PopAsync(false);
                await Shell.Current.GoToAsync("//main/accountSettings");
            }).GetAwaiter().GetResult();
            Show();
        }

        static async Task<AccountSettingsViewModel> AccountMenuAsync(AccountMenuOption option)
        {
            var vm = (AccountSettingsViewModel)(await GoAsync("//main/accountSettings")).BindingContext;
            await Run(() => vm.InitializeAsync(null));
            AppFixture.OnMainThread(() => { vm.AccountMenuActionCommand.Execute(vm.MenuItems.First(m => m.Option == option)); return 0; });
            return vm;
        }

        // Subscriptions: the billing stand-in answers unpaid

        [Fact]
        public async Task UnlockOffersThePlansAndNoPurchaseMakesTheAccountPaid()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();

            AppFixture.OnMainThread(() => { App.ShowInAppPurchase(); return 0; });
            var page = await UntilAsync(() => Top, p => p is InAppPurchasePage);
            var vm = (InAppPurchaseViewModel)page.BindingContext;
            Assert.Contains(vm.Subscriptions, s => s.SubscriptionType == ChartBuilderSubscriptionType.Individual);

            AppFixture.OnMainThread(() => { vm.SubscribeCommand.Execute(vm.FirstSubscription.SubscriptionType); return 0; });
            await Run(() => Get<IAccountRefreshService>().RefreshAsync());

            Assert.False(Get<IAccountProvider>().CurrentAccount.SubscriptionState.HasActiveSubscription());
            lock (Backend.Store.Current.Lock)
                Assert.Equal(0, Backend.Store.Current.FindUser(userName).Subscription.IndividualSubscriptionID);
            AppFixture.OnMainThread(() => { vm.CloseCommand.Execute(null); return 0; });
            Assert.IsNotType<InAppPurchasePage>(await UntilAsync(() => Top, p => !(p is InAppPurchasePage)));
        }

        [Fact]
        public async Task APaidAccountIsOfferedNoPlan()
        {
            await ServerJobsTests.SignInNewUserAsync(paid: true);

            AppFixture.OnMainThread(() => { App.ShowInAppPurchase(); return 0; });

            Assert.IsNotType<InAppPurchasePage>(AppFixture.OnMainThread(() => { HostPlatform.Loop.Settle(); return Top; }));
        }

        [Fact]
        public async Task SubscriptionsListThePlansAndRestoringFindsNoPurchase()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var vm = (SubscriptionsViewModel)(await GoAsync("subscriptions")).BindingContext;
            await UntilAsync(() => vm.InactiveSubscriptions.Count, n => n > 0);
            Assert.Empty(vm.ActiveSubscriptions);
            Assert.All(vm.InactiveSubscriptions, s => Assert.False(string.IsNullOrEmpty(s.Name)));

            AppFixture.OnMainThread(() => { vm.RestorePurchasesCommand.Execute(null); return 0; });
            // restoring tells what the store holds (nothing, the billing stand-in answers unpaid); the dialog is answered
            Assert.NotNull(await UntilAsync(() => Dialogs.Current, d => d != null));
            Dialogs.Choose(1);
            Assert.Empty(vm.ActiveSubscriptions);
        }

        [Fact]
        public async Task APaidAccountsPlanShowsAsActiveWithItsManageLink()
        {
            await ServerJobsTests.SignInNewUserAsync(paid: true);
            var vm = (SubscriptionsViewModel)(await GoAsync("subscriptions")).BindingContext;
            var plan = await UntilAsync(() => vm.ActiveSubscriptions.FirstOrDefault(), p => p != null);
            Assert.Equal(ChartBuilder.Core.Resources.AppResources.BillingIndividualProductName, plan.Name);

            var console = Console.Out;
            var printed = new System.IO.StringWriter();
            Console.SetOut(printed);
            try { AppFixture.OnMainThread(() => { vm.SubscriptionActionCommand.Execute(plan); HostPlatform.Loop.Settle(); return 0; }); }
            finally { Console.SetOut(console); }
            Assert.Contains("/premium/subscriptions/", printed.ToString());
        }

        // Playback sync: the stand-in server is also the playback device

        static async Task<PlaybackSyncViewModel> PlaybackSyncPageAsync()
        {
            await GoAsync("playbackSync");
            await Run(() => PopupNavigation.Instance.PopAllAsync());
            var vm = (PlaybackSyncViewModel)AppFixture.OnMainThread(() => Shell.Current.CurrentPage).BindingContext;
            await UntilAsync(() => vm.HasDevices, found => found);
            return vm;
        }

        [Fact]
        public async Task ADiscoveredDeviceIsConnectedAndDisconnected()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var vm = await PlaybackSyncPageAsync();
            var device = vm.PlaybackDevices.Single();
            Assert.Equal(new Uri(AppFixture.ServerAddress).Port, int.Parse(device.IpAddress.Split(':')[1]));

            AppFixture.OnMainThread(() => { vm.ConnectToPlaybackDeviceCommand.Execute(device); return 0; });
            await UntilAsync(() => vm.SyncService.IsConnected, c => c);
            Assert.Equal(PlaybackSyncConnectionState.Connected, device.ConnectionStatus);

            AppFixture.OnMainThread(() => { vm.DisconnectFromPlaybackDeviceCommand.Execute(null); return 0; });
            Assert.False(await UntilAsync(() => vm.SyncService.IsConnected, c => !c));
        }

        [Fact]
        public async Task AnAddressTypedByHandIsConnectedAndKept()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var vm = (PlaybackSyncManualConnectViewModel)SimpleIoc.Default.GetInstanceWithoutCaching<IPlaybackSyncManualConnectViewModel>();
            var address = "127.0.0.1:" + new Uri(AppFixture.ServerAddress).Port;

            vm.IpAddress = "my playback";
            Assert.Equal(LogicResultType.Failed, await AppFixture.Run(vm.ConnectAsync));
            Assert.False(string.IsNullOrEmpty(vm.IpAddressValidationText));
            vm.IpAddress = address;
            Assert.Equal(LogicResultType.Success, await AppFixture.Run(vm.ConnectAsync));

            Assert.True(Get<IPlaybackSyncService>().IsConnected);
            Assert.Equal(address, Xamarin.Essentials.Preferences.Get("lastConnectedAddress", ""));
        }

        [Fact]
        public async Task AnOpenedSetlistFollowsTheDevice()
        {
            await ServerJobsTests.SignInNewUserAsync(paid: true);
            // signing in closed the pages other tests left open, as the app resets every tab when the account changes
            await Run(() => Shell.Current.GoToAsync("//main/accountSettings"));
            Show();
            var setlists = Get<ISetlistService>();
            async Task<int> SavedSetlistAsync(string title, params int[] contentIDs)
            {
                var id = (await AppFixture.Run(() => setlists.CreateSetlistAsync(title, DateTime.Today, false, false, false, 0, new System.Collections.Generic.List<ServiceTime>()))).Payload.ID;
                foreach (var contentID in contentIDs)
                    await AppFixture.Run(() => setlists.AddSetlistSongAsync(id, new SetlistSong { Title = "Hymn", ContentID = contentID, ContentType = ChartContentType.DralalioChart, KeyID = 6, OriginalKeyID = 6 }));
                await AppFixture.Run(() => setlists.UploadModifiedSetlistAsync(id, "Two hymns", true));
                return id;
            }
            // the device plays the user's next setlist
            var first = await SavedSetlistAsync("First set", 1, 5);
            var sync = await PlaybackSyncPageAsync();
            AppFixture.OnMainThread(() => { sync.ConnectToPlaybackDeviceCommand.Execute(sync.PlaybackDevices.Single()); return 0; });
            await UntilAsync(() => sync.SyncService.IsConnected, c => c);

            // the sync turns the rehearsal mix player off once it is on; on earlier, the player could still jump to its
            // first section as the page loads, a jump the page passes on as the user's and so ends the sync
            AppFixture.OnMainThread(() => FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = false);
            AppFixture.OnMainThread(() => { sync.OpenSetlistCommand.Execute(null); return 0; });
            var page = await UntilAsync(() => Shell.Current.CurrentPage, p => p is SetlistPage);
            var vm = (SetlistViewModel)page.BindingContext;
            Assert.True(await UntilAsync(() => sync.SyncService.IsActive, active => active));
            Assert.Equal(first, vm.Setlist.ID);

            // the device moves on a section every 4 s and to the next song after the song's sections
            async Task FollowsTheDeviceAsync()
            {
                var followed = await UntilAsync(() => (Active: sync.SyncService.IsActive, Device: sync.SyncService.PlaybackSetlistSongID, Shown: vm.Setlist?.Songs.ElementAtOrDefault(vm.CurrentChartIndex)?.ID ?? 0),
                    s => s.Active && s.Device != vm.Setlist?.Songs[0].ID && s.Shown == s.Device, 40);
                Assert.True(followed.Active);
                Assert.Equal(followed.Device, followed.Shown);
                Assert.NotEqual(vm.Setlist.Songs[0].ID, followed.Shown);
            }
            await FollowsTheDeviceAsync();

            // the device moves to another saved setlist: the app opens it and stays in sync
            var second = await SavedSetlistAsync("Second set", 3, 6);
            lock (Backend.Store.Current.Lock)
                Backend.Store.Current.Data.DeviceSetlistID = second;
            await UntilAsync(() => vm.Setlist?.ID, id => id == second, 30);
            await FollowsTheDeviceAsync();

            // and back to the first, whose charts are kept: it stays in sync
            lock (Backend.Store.Current.Lock)
                Backend.Store.Current.Data.DeviceSetlistID = first;
            await UntilAsync(() => vm.Setlist?.ID, id => id == first, 30);
            await FollowsTheDeviceAsync();
        }

        // External controllers: the platform sends each key press as a NavigationDeviceActionMessage

        static async Task<ExternalControllerViewModel> MapMidiKeyAsync(NavigationDeviceAction action, string key)
        {
            // as the program's start does (stubs/Host Program)
            await Run(() => Get<INavigationDeviceManager>().ConnectToDefaultDevicesAsync());
            var vm = (ExternalControllerViewModel)(await GoAsync("externalController")).BindingContext;
            await UntilAsync(() => vm.SelectedDevice, d => d != null);
            AppFixture.OnMainThread(() =>
            {
                vm.SelectedDevice = vm.Devices.First(d => d.Device.Type == NavigationDeviceType.Midi);
                vm.SelectedAction = action;
                App.Messenger.Send(new NavigationDeviceActionMessage(NavigationDeviceType.Midi, key));
                return 0;
            });
            return vm;
        }

        [Fact]
        public async Task AKeyPressIsMappedToTheChosenActionAndKept()
        {
            await ServerJobsTests.SignInNewUserAsync();

            var vm = await MapMidiKeyAsync(NavigationDeviceAction.SongNext, "64");

            Assert.Equal("64", await UntilAsync(() => vm.SongNextMapping, k => k != null));
            Func<NavigationDevice, bool> saved = d => d.Type == NavigationDeviceType.Midi && d.SongNextMapping == "64";
            for (var i = 0; i < 100 && !(await AppFixture.Run(() => Get<INavigationDeviceManager>().GetMappedDevicesAsync())).Any(saved); i++)
                await Task.Delay(50);
            Assert.Contains(await AppFixture.Run(() => Get<INavigationDeviceManager>().GetMappedDevicesAsync()), d => saved(d));
            AppFixture.OnMainThread(() => { vm.ResetMappingCommand.Execute(null); return 0; });
            Assert.Null(vm.SongNextMapping);
            for (var i = 0; i < 100 && (await AppFixture.Run(() => Get<INavigationDeviceManager>().GetMappedDevicesAsync())).Any(saved); i++)
                await Task.Delay(50);
            Assert.DoesNotContain(await AppFixture.Run(() => Get<INavigationDeviceManager>().GetMappedDevicesAsync()), d => saved(d));
        }

        [Fact]
        public async Task AMappedKeyTurnsToTheNextSongOnlyOutsideMapping()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var controller = await MapMidiKeyAsync(NavigationDeviceAction.SongNext, "65");
            await UntilAsync(() => controller.SongNextMapping, k => k != null);
            var vm = await OpenDemoSetlistAsync();

            AppFixture.OnMainThread(() => { controller.NavigationDeviceServiceMode = NavigationDeviceServiceMode.DeviceKeyMapping; App.Messenger.Send(new NavigationDeviceActionMessage(NavigationDeviceType.Midi, "65")); return 0; });
            Assert.Equal(0, await UntilAsync(() => vm.CurrentChartIndex, i => i != 0, 2));
            AppFixture.OnMainThread(() => { controller.NavigationDeviceServiceMode = NavigationDeviceServiceMode.ChartNavigation; App.Messenger.Send(new NavigationDeviceActionMessage(NavigationDeviceType.Midi, "65")); return 0; });

            Assert.Equal(1, await UntilAsync(() => vm.CurrentChartIndex, i => i != 0));
        }

        static async Task<SetlistViewModel> OpenDemoSetlistAsync()
        {
            AppFixture.OnMainThread(() => { App.Messenger.Send(new SetlistOpenRequestMessage(0, 0, showDemoSetlist: true)); return 0; });
            var page = await UntilAsync(() => Shell.Current.CurrentPage, p => p is SetlistPage);
            var vm = (SetlistViewModel)page.BindingContext;
            await UntilAsync(() => vm.MeasuredCharts?.Count ?? 0, n => n > 1, 20);
            return vm;
        }

        // Help and support

        [Fact]
        public async Task AHelpRequestReachesSupportOnlyWithAText()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            await AccountMenuAsync(AccountMenuOption.HelpAndSupport);
            var page = await UntilAsync(() => Top, p => p is HelpAndSupportPage);
            var vm = (HelpAndSupportViewModel)page.BindingContext;

            AppFixture.OnMainThread(() => { vm.SendCommand.Execute(null); return 0; });
            Assert.False(string.IsNullOrEmpty(await UntilAsync(() => vm.IssueValidationText, t => !string.IsNullOrEmpty(t))));
            vm.IssueText = "The bridge of Shenandoah has a wrong chord";
            AppFixture.OnMainThread(() => { vm.SendCommand.Execute(null); return 0; });

            await UntilAsync(() => Top, p => !(p is HelpAndSupportPage));
            lock (Backend.Store.Current.Lock)
                Assert.Contains(Backend.Store.Current.Data.Requests, r => r.Text.Contains(userName) && r.Text.Contains("wrong chord"));
        }

        // Demo mode and deep links: links reach the app as Android hands them on, through SendOnAppLinkRequestReceived

        /// <summary>Taps a link of the page a popup's web view shows, as on the screen.</summary>
        static void TapLink(Page popup, string link) => AppFixture.OnMainThread(() =>
        {
            var web = popup.FindByName<WebView>("_webView");
            HostWebView.Open(web, HostWebView.Read(web).Single(l => l.Link == "chartbuilder://" + link).Link);
            return 0;
        });

        /// <summary>Logs in on the login page as a user does.</summary>
        static async Task LogInAsync(string userName)
        {
            var vm = (LoginViewModel)(await UntilAsync(AppFixture.Present, p => p is LoginPage)).BindingContext;
            Show();
            vm.Username = userName;
            vm.Password = "secret1";
            Execute(vm.LoginCommand);
        }

        [Fact]
        public async Task DemoModeShowsItsPageWhoseLinkOpensTheDemoSetlist()
        {
            await ServerJobsTests.SignInNewUserAsync();
            await AccountMenuAsync(AccountMenuOption.DemoMode);
            var popup = await UntilAsync(() => Popup, p => p is AdsPage);
            Show(); // the demo setlist is fetched while the page shows

            TapLink(popup, "load-demo-setlist/");

            var page = await UntilAsync(() => Top, p => p is SetlistOverviewPage);
            Assert.True(await UntilAsync(() => ((SetlistOverviewViewModel)page.BindingContext).IsDemoSetlist, d => d));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task AFirstLogInShowsWhatsNewWhichItsLinkCloses()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            // as on a device that hasn't shown what's new yet
            await Run(() => Get<IUserNotificationFlagService>().SetFlagForNotificationAsync(UserNotification.WhatsNew, false, TimeSpan.FromDays(-1), NotificationContext.Application));
            await Run(() => Get<IAuthenticationService>().LogOutAsync());
            await GoAsync("///login");

            await LogInAsync(userName);
            var popup = await UntilAsync(() => Popup, p => p is AdsPage);
            Assert.Contains(AppFixture.OnMainThread(() => HostWebView.Read(popup.FindByName<WebView>("_webView"))), l => l.Text == "What's New");
            TapLink(popup, "close-ads-window/");

            Assert.Null(await UntilAsync(() => Popup, p => p == null));
        }

        [Fact]
        public async Task ALinkToAMissingSetlistSaysSoAndGoesBack()
        {
            await ServerJobsTests.SignInNewUserAsync();

            AppFixture.OnMainThread(() => { AppFixture.App.SendOnAppLinkRequestReceived(new Uri("chartbuilder://setlist?setlistid=999&version=1")); return 0; });

            Assert.Equal(ChartBuilder.Core.Resources.AppResources.SetlistNotFoundText, (await UntilAsync(() => Dialogs.Current, d => d != null)).Title);
            Dialogs.Choose(1);
            Assert.IsNotType<SetlistOverviewPage>(await UntilAsync(() => Top, p => !(p is SetlistOverviewPage)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // a member of several organizations chooses one after logging in
        public async Task ASetlistLinkOpenedLoggedOutOpensThatSetlistAfterLogIn(bool severalOrganizations)
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            var created = await AppFixture.Run(() => Get<ISetlistService>().CreateSetlistAsync("Linked later", DateTime.Today, false, false, false, 0, new System.Collections.Generic.List<ServiceTime>()));
            await Run(() => Get<IAuthenticationService>().LogOutAsync());
            if (severalOrganizations)
                lock (Backend.Store.Current.Lock)
                    Backend.Store.Current.AddOrganization(Backend.Store.Current.FindUser(userName), "Choir", false);

            // the app asks for a log-in once in 15 seconds at most: the link's request must not fall in an earlier one's
            await Until(() => !(bool)typeof(ChartBuilder.XForms.Utility.ReauthenticateMessageNotifier).GetField("_isLockedByTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Get<ChartBuilder.XForms.Utility.ReauthenticateMessageNotifier>()));
            AppFixture.OnMainThread(() => { AppFixture.App.SendOnAppLinkRequestReceived(new Uri($"chartbuilder://setlist?setlistid={created.Payload.ID}&version={created.Payload.Version}")); return 0; });
            GC.Collect(); // as the runtime may while the user types
            await LogInAsync(userName);
            if (severalOrganizations)
            {
                var organizations = (OrganizationSelectionViewModel)(await UntilAsync(AppFixture.Present, p => p is OrganizationSelectionPage)).BindingContext;
                // a user's tap comes after the page's navigation is through (the app drops a navigation begun within 200 ms of another)
                await Navigated();
                Execute(organizations.SelectOrganizationCommand, organizations.Organizations.Single(o => o.Title != "Choir"));
            }

            var page = await UntilAsync(() => { AppFixture.Present(); return Shell.Current.CurrentPage; }, p => p is SetlistOverviewPage);
            Assert.Equal(created.Payload.ID, (await UntilAsync(() => ((SetlistOverviewViewModel)page.BindingContext).Setlist, s => s != null)).ID);
        }

        [Fact]
        public async Task ASetlistLinkOpensThatSetlist()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var created = await AppFixture.Run(() => Get<ISetlistService>().CreateSetlistAsync("Linked service", DateTime.Today, false, false, false, 0, new System.Collections.Generic.List<ServiceTime>()));

            AppFixture.OnMainThread(() => { AppFixture.App.SendOnAppLinkRequestReceived(new Uri($"chartbuilder://setlist?setlistid={created.Payload.ID}&version={created.Payload.Version}")); return 0; });

            var page = await UntilAsync(() => Top, p => p is SetlistOverviewPage);
            Assert.Equal(created.Payload.ID, (await UntilAsync(() => ((SetlistOverviewViewModel)page.BindingContext).Setlist, s => s != null)).ID);
        }
    }
}
