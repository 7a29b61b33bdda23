using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.Resources;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Start-up, onboarding and account jobs, done on the pages a user reaches.</summary>
    [Collection("App")]
    public class AccountJobsTests
    {
        public AccountJobsTests() => AppFixture.Reset();

        /// <summary>Runs the app's queued work, shows the page navigated to and returns it.</summary>
        static Page Show() => AppFixture.OnMainThread(() =>
        {
            HostPlatform.Loop.Settle(otherThreadsMilliseconds: 1000);
            AppFixture.Present();
            HostPlatform.Loop.Settle(otherThreadsMilliseconds: 1000);
            return AppFixture.Present();
        });

        static async Task<Page> GoAsync(string route, bool modal = false)
        {
            CloseDialogs();
            await AppFixture.Run(async () =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                await FormsApp.Navigation.PopAllModalsAsync();
                await FormsApp.Navigation.NavigateToAsync(route, null, modal);
                return 0;
            });
            return Show();
        }

        /// <summary>The Account tab at its root, as a tap on the tab shows it.</summary>
        static async Task<AccountSettingsViewModel> AccountTabAsync()
        {
            await GoAsync("///main/accountSettings");
            await AppFixture.Run(async () => { await FormsApp.Navigation.PopToRootAsync(); return 0; });
            return (AccountSettingsViewModel)((AccountSettingsPage)Show()).BindingContext;
        }

        static Page Do(ICommand command, object parameter = null)
        {
            AppFixture.OnMainThread(() => { command.Execute(parameter); return 0; });
            return Show();
        }

        static string Location => AppFixture.OnMainThread(() => Shell.Current.CurrentState.Location.OriginalString);

        /// <summary>Answers dialogs another job left open, so the next one seen is this job's.</summary>
        static void CloseDialogs()
        {
            while (Dialogs.Current is Dialogs.Dialog dialog && Dialogs.Choose(dialog.Choices.Length)) { }
        }

        static async Task<Dialogs.Dialog> DialogAsync()
        {
            for (var i = 0; i < 100 && Dialogs.Current == null; i++)
                await Task.Delay(50);
            return Dialogs.Current;
        }

        /// <summary>Closes the what's-new popup a sign-in may open.</summary>
        static Task ClosePopupsAsync() =>
            AppFixture.Run(async () => { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(); return 0; });

        static string Printed(Action action)
        {
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try { action(); }
            finally { Console.SetOut(console); }
            return printed.ToString();
        }

        static async Task<LoginViewModel> LoginPageAsync()
        {
            await AppFixture.Run(async () => { await Get<IAuthenticationService>().LogOutAsync(); return 0; });
            return (LoginViewModel)((LoginPage)await GoAsync("///login")).BindingContext;
        }

        [Fact]
        public async Task FirstLaunchLeadsToTheTourOrToLogin()
        {
            Assert.False(ChartBuilder.Core.App.FirstLaunch.ShouldShowFirstLaunchExperience());
            var vm = (FirstLaunchViewModel)((FirstLaunchPage)await GoAsync("///firstlaunch")).BindingContext;

            Assert.IsType<OnboardingPage>(Do(vm.NextCommand));
            await GoAsync("///firstlaunch");
            Do(vm.LoginCommand);

            Assert.Equal("//login", Location);
        }

        [Fact]
        public async Task TheTourShowsFourPagesOfTheirOwnAndEndsAtLogin()
        {
            var page = (OnboardingPage)await GoAsync("welcome");
            var vm = (OnboardingViewModel)page.BindingContext;

            Assert.Equal(4, vm.Pages.Select(p => p.HeaderText).Distinct().Count());
            Assert.Equal(4, vm.Pages.Select(p => p.DetailText).Distinct().Count());
            Assert.False(vm.ShowBackButton);
            Do(vm.NextCommand);
            Do(vm.BackCommand);
            Assert.Equal(0, vm.PageNumber);
            for (var i = 0; i < 4; i++)
                Do(vm.NextCommand);

            Assert.Equal("//login", Location);
        }

        [Fact]
        public async Task LogInShowsTheServersMessageForAWrongPasswordThenOpensMain()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            var vm = await LoginPageAsync();
            vm.Username = userName;
            vm.Password = "wrong1";

            Do(vm.LoginCommand);
            var dialog = await DialogAsync();
            Assert.Equal("The username or password is incorrect.", dialog?.Message);
            Dialogs.Choose(1);
            Assert.Equal("//login", Location);

            vm.Password = "secret1";
            Do(vm.LoginCommand);
            await ClosePopupsAsync();

            Assert.StartsWith("//main", Location);
            Assert.Equal(userName, Get<IAccountProvider>().CurrentAccount.UserName);
        }

        [Fact]
        public async Task ForgotPasswordOpensTheWebsitesPage()
        {
            var vm = await LoginPageAsync();

            var printed = Printed(() => Do(vm.ForgotPasswordCommand));

            Assert.Contains("https://www.welrodex.com/forgot.aspx", printed);
        }

        [Fact]
        public async Task CreateAnAccountThroughTheSurveyOpensMain()
        {
            await AppFixture.Run(async () => { await Get<IAuthenticationService>().LogOutAsync(); return 0; });
            var email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            var form = (CreateAccountViewModel)((CreateAccountPage)await GoAsync("///register")).BindingContext;
            form.FirstName = "Grace";
            form.LastName = "Hopper";
            form.Email = email;
            form.Password = "Secret123";
            form.ConfirmPassword = "Secret124";
            form.AcceptsTerms = true;

            Do(form.NextCommand);
            Assert.False(string.IsNullOrEmpty(form.ConfirmPasswordValidationText));
            form.ConfirmPassword = "Secret123";
            var survey = (CreateAccountViewModel)Assert.IsType<SurveyPage>(Do(form.NextCommand)).BindingContext;
            Assert.NotSame(form, survey);
            survey.IsIndividual = false;
            Do(survey.CreateAccountCommand);
            await ClosePopupsAsync();

            Assert.StartsWith("//main", Location);
            Assert.Equal(email, Get<IAccountProvider>().CurrentAccount.UserName);
            lock (Backend.Store.Current.Lock)
                Assert.Equal("Grace Hopper Team", Backend.Store.Current.Org(Get<IAccountProvider>().CurrentAccount.SelectedOrganization.ID).Title);
        }

        [Fact]
        public async Task AMemberOfSeveralOrganizationsChoosesOneAtLogIn()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            Backend.Organization team;
            lock (Backend.Store.Current.Lock)
                team = Backend.Store.Current.AddOrganization(Backend.Store.Current.FindUser(userName), "Choir", false);
            var login = await LoginPageAsync();
            login.Username = userName;
            login.Password = "secret1";

            var page = Assert.IsType<OrganizationSelectionPage>(Do(login.LoginCommand));
            var vm = (OrganizationSelectionViewModel)page.BindingContext;
            Assert.Equal(2, vm.Organizations.Count);
            Do(vm.SelectOrganizationCommand, vm.Organizations.Single(o => o.ID == team.CustomerID));
            await ClosePopupsAsync();

            Assert.StartsWith("//main", Location);
            var account = Get<IAccountProvider>().CurrentAccount;
            Assert.Equal(team.CustomerID, account.SelectedOrganization.ID);
            lock (Backend.Store.Current.Lock)
                Assert.Equal(team.CustomerID, Backend.Store.Current.FindSession(account.Token).CustomerID);
        }

        [Fact]
        public async Task LogOutAfterConfirmingEndsTheSessionAndOpensLogin()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var token = Get<IAccountProvider>().CurrentAccount.Token;
            var vm = await AccountTabAsync();
            AppFixture.OnMainThread(() => { Get<IThemeManager>().ChangeTheme(ApplicationTheme.Dark); return 0; });

            Do(vm.AccountMenuActionCommand, vm.MenuItems.Single(m => m.Option == AccountMenuOption.Logout));
            Assert.Equal("Log Out", (await DialogAsync())?.Choices[0]);
            Dialogs.Choose(1);
            for (var i = 0; i < 100 && Location != "//login"; i++)
            {
                await Task.Delay(50);
                Show();
            }

            Assert.Equal("//login", Location);
            Assert.Null(Get<IAccountProvider>().CurrentAccount);
            Assert.Equal(ApplicationTheme.System, Get<IThemeManager>().UserThemeSetting);
            lock (Backend.Store.Current.Lock)
                Assert.Null(Backend.Store.Current.FindSession(token));
        }

        [Fact]
        public async Task TheAccountTabShowsTheProfileAndCopiesDiagnostics()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            var vm = await AccountTabAsync();

            // a double tap on the avatar, as the Host's screen offers it
            var avatar = AppFixture.OnMainThread(() => Show().Descendants().OfType<ChartBuilder.XForms.Controls.CustomCachedImage>().Single(i => i.GestureRecognizers.Any()));
            AppFixture.OnMainThread(() => { TextScreen.Tap(avatar, 2); return 0; });
            var printed = Printed(() => Do(vm.AccountMenuActionCommand, vm.MenuItems.Single(m => m.Option == AccountMenuOption.UserGuide)));
            var about = Do(vm.AccountMenuActionCommand, vm.MenuItems.Single(m => m.Option == AccountMenuOption.About));

            Assert.Equal("Ada Lovelace", vm.FullName);
            Assert.Equal("Ada Lovelace", vm.SelectedOrganizationTitle);
            Assert.Contains($"UserID: {Get<IAccountProvider>().CurrentAccount.UserID}", await Xamarin.Essentials.Clipboard.GetTextAsync());
            Assert.Contains("Open in browser: http", printed);
            Assert.False(string.IsNullOrEmpty(((AboutViewModel)Assert.IsType<AboutPage>(about).BindingContext).VersionText));
        }

        [Fact]
        public async Task AThemeChosenIsAppliedAndKept()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var account = await AccountTabAsync();
            var vm = (AppThemeViewModel)Do(account.AccountMenuActionCommand, account.MenuItems.Single(m => m.Option == AccountMenuOption.AppThemeSettings)).BindingContext;

            Do(vm.SelectThemeCommand, ApplicationTheme.Dark);

            Assert.True(vm.ThemeOptions.Single(o => o.Theme == ApplicationTheme.Dark).IsSelected);
            Assert.Equal(ApplicationTheme.Dark, await AppFixture.Run(() => Get<IAccountSettingsService>().GetApplicationThemeAsync()));
            Assert.Contains(AppFixture.OnMainThread(() => Application.Current.Resources.MergedDictionaries.ToList()), d => d is DarkTheme);
            Do(vm.SelectThemeCommand, ApplicationTheme.System);
            Assert.Contains(AppFixture.OnMainThread(() => Application.Current.Resources.MergedDictionaries.ToList()), d => d is LightTheme);
            // Light chosen while System already shows it is kept too
            Do(vm.SelectThemeCommand, ApplicationTheme.Light);
            await Until(() => Get<IThemeManager>().UserThemeSetting == ApplicationTheme.Light);
            Assert.Equal(ApplicationTheme.Light, await AppFixture.Run(() => Get<IAccountSettingsService>().GetApplicationThemeAsync()));
        }

        [Fact]
        public async Task DeveloperToolsAreOfferedToInternalUsersOnly()
        {
            var userName = await ServerJobsTests.SignInNewUserAsync();
            var vm = await AccountTabAsync();

            Assert.False(Get<IAccountProvider>().CurrentAccount.IsInternalUser);
            Assert.DoesNotContain(vm.MenuItems, m => m.Option == AccountMenuOption.DeveloperTools);

            // marked internal in the server's state, as by hand; the Account tab refreshes the account as it appears
            lock (Backend.Store.Current.Lock)
                Backend.Store.Current.FindUser(userName).Internal = true;
            await AppFixture.Run(async () => { await vm.InitializeAsync(null); return 0; });
            var tools = (DeveloperToolsViewModel)Do(vm.AccountMenuActionCommand, vm.MenuItems.Single(m => m.Option == AccountMenuOption.DeveloperTools)).BindingContext;
            Do(tools.SelectEnvironmentCommand, "False");
            Assert.False(Get<IApiEnvironmentService>().IsProduction);
            Do(tools.SelectEnvironmentCommand, "True");
            Assert.True(tools.IsProductionSelected);
        }

        [Fact]
        public async Task TheWhatsNewFlagOutlivesAnOrganizationSwitch()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var flags = Get<IUserNotificationFlagService>();
            await AppFixture.Run(async () => { await flags.SetFlagForNotificationAsync(UserNotification.WhatsNew, true, null, NotificationContext.Application); return 0; });

            await ServerJobsTests.SignInNewUserAsync();

            Assert.True(await AppFixture.Run(() => flags.HasShownNotificationAsync(UserNotification.WhatsNew, NotificationContext.Application)));
            Assert.False(await AppFixture.Run(() => flags.HasShownNotificationAsync(UserNotification.DemoSetlist)));

            // a flag cleared again, as a renewed subscription clears its expiry notice's, is not shown
            await AppFixture.Run(async () => { await flags.SetFlagForNotificationAsync(UserNotification.WhatsNew, false, null, NotificationContext.Application); return 0; });
            Assert.False(await AppFixture.Run(() => flags.HasShownNotificationAsync(UserNotification.WhatsNew, NotificationContext.Application)));
        }

        [Fact]
        public async Task AnAccountSaveThatWaitedForItsLockNeedsNoMainThreadToFinish()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var provider = Get<IAccountProvider>();
            var account = provider.CurrentAccount;
            var mutex = (SemaphoreSlim)typeof(AccountProvider).GetField("_currentAccountMutex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var main = HostPlatform.Loop.Thread;
            var entered = new ManualResetEventSlim();
            var held = new ManualResetEventSlim();
            var saving = new ManualResetEventSlim();
            var returned = new ManualResetEventSlim();
            var queued = new ManualResetEventSlim();
            var released = new ManualResetEventSlim();
            var read = new ManualResetEventSlim();

            // the main thread saves the account while another thread holds the lock for a moment, as the account's getter does
            HostPlatform.Loop.Post(_ => { entered.Set(); held.Wait(); saving.Set(); provider.SaveAsync(account, false); returned.Set(); }, null);
            entered.Wait();
            mutex.Wait();
            held.Set();
            Assert.True(SpinWait.SpinUntil(() => returned.IsSet || saving.IsSet && main.ThreadState.HasFlag(ThreadState.WaitSleepJoin), 20000));
            // a binding that reads the account is queued on the main thread before the lock is handed on
            HostPlatform.Loop.Post(_ => { queued.Set(); released.Wait(); _ = provider.CurrentAccount; read.Set(); }, null);
            if (returned.IsSet)
                queued.Wait();
            mutex.Release();
            released.Set();
            try
            {
                Assert.True(read.Wait(20000), "the main thread froze reading the account");
            }
            finally
            {
                if (!read.IsSet)
                    mutex.Release();
            }
        }
    }
}
