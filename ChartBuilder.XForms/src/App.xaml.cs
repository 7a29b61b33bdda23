/*
 * Boots the app. The constructor registers services in SimpleIoc and configures image loading. It
 * then blocks on account setup, upgrade cleanup and reading the saved tab index before building
 * the AppShell and routing to first-launch, main or login. A second, non-blocking task loads
 * reference data and store version info. Static members expose shared state such as the current
 * chart, screen density and chart customizations, and the lifecycle overrides keep IsActive,
 * navigation suspension and the theme in step with the OS.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Services;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using FFImageLoading;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Svg;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]

namespace ChartBuilder.XForms
{
    public partial class FormsApp : Xamarin.Forms.Application
    {
        public FormsApp(IPlatformInitializer platformInitializer)
        {
            InitializeComponent();

            iOSSpecific.Application.SetHandleControlUpdatesOnMainThread(On<iOS>(), true);

            // A null initializer skips platform setup instead of throwing.
            platformInitializer?.Init();

            Sharpnado.Tabs.Initializer.Initialize(false, false);
            Sharpnado.Shades.Initializer.Initialize(false, false);

            // Every GetInstance call below depends on these registrations, so this call must come
            // before them.
            RegisterServices();

            SvgImageSource.RegisterAssembly();
            SvgImageSource.RegisterAssembly(typeof(App));

            var httpClientFactory = SimpleIoc.Default.GetInstance<IFactory<HttpClient>>();
            ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration
            {
                HttpClient = httpClientFactory.Create(),
                ClearMemoryCacheOnOutOfMemory = true,
                ExecuteCallbacksOnUIThread = true,
                TryToReadDiskCacheDurationFromHttpHeaders = false,
                HttpReadTimeout = 120
            });

            var accountProvider = SimpleIoc.Default.GetInstance<IAccountProvider>();
            var upgradeService = SimpleIoc.Default.GetInstance<IUpgradeService>();
            var accountSettingsService = SimpleIoc.Default.GetInstance<IAccountSettingsService>();

            int initialTabIndex = 0;

            // The steps run in this order, and Wait blocks the constructor until all of them
            // finish, so the shell is built with the stored tab index. Running them on a pool
            // thread means their awaits do not need the blocked UI thread to resume. A failure
            // surfaces from Wait as an AggregateException.
            Task.Run(async () =>
            {
                await accountProvider.InitializeAsync();
                await upgradeService.PurgeLocalStorageOnUpgradeAsync();
                // On a first-time launch, leftover account data is deleted before the tab index is
                // read.
                await CleanAccountOnFirstUseAsync(accountProvider);
                initialTabIndex = await accountSettingsService.GetSelectedTabIndexAsync();
            }).Wait();

            var shell = new AppShell(initialTabIndex);
            MainPage = shell;

            // NavigateToFirstPage is async void and is not awaited, so the constructor returns
            // while routing may still be in progress.
            NavigateToFirstPage(shell, accountProvider);

            // This task is fire-and-forget, so its failures never reach the constructor. The
            // hasRunBefore flag is set only if every earlier step in it succeeds.
            Task.Run(async () =>
            {
                await SimpleIoc.Default.GetInstance<IReferenceDataService>().InitAsync();
                await upgradeService.QueryStoreForAppVersionInfoAsync();

                // A null account counts as false, which leaves analytics enabled.
                if (accountProvider.CurrentAccount?.IsInternalUser ?? false)
                {
                    await App.Analytics.SetEnabledAsync(false);
                }

                App.FirstLaunch.SetLaunchFlag("hasRunBefore", true);
            });
        }

        /// <summary>
        /// Resolved from the container on every read, so it always reflects the theme manager's
        /// current value.
        /// </summary>
        public static ApplicationTheme CurrentTheme =>
            SimpleIoc.Default.GetInstance<IThemeManager>().CurrentTheme;

        /// <summary>
        /// Assigned in OnStart after an await, so it stays null until then; ResolveSectionWidth
        /// checks for that, but ApplyCanvasScale reads ChartScale from it directly.
        /// </summary>
        public static ChartCustomizations ChartCustomizations { get; private set; }

        /// <summary>
        /// Recomputed from the main page width on every read.
        /// </summary>
        public static double SectionWidth => ResolveSectionWidth();

        public static Chart CurrentChart { get; private set; }

        public static ChartAttributeSettings CurrentChartSettings { get; set; }

        /// <summary>
        /// Set only in OnStart, after the two-second delay, and checked there first, so
        /// ApplicationInitializedMessage is sent at most once.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// True between OnResume and OnSleep; OnStart also sets it by calling OnResume.
        /// </summary>
        public static bool IsActive { get; private set; }

        /// <summary>
        /// The chart is stored before the message is sent, so handlers that read CurrentChart see
        /// the new value.
        /// </summary>
        public static void SetCurrentChart(Chart chart)
        {
            CurrentChart = chart;
            App.Messenger.Send(new CurrentChartChangedMessage(chart));
        }

        /// <summary>
        /// Read from Xamarin.Essentials on every access rather than cached.
        /// </summary>
        public static double ScreenDensity => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

        public static INavigationService Navigation => SimpleIoc.Default.GetInstance<INavigationService>();

        /// <summary>
        /// As an async void override, this returns to the platform at the first await, and the
        /// remaining work, including loading ChartCustomizations and the initialization message,
        /// finishes later.
        /// </summary>
        protected override async void OnStart()
        {
            Xamarin.Essentials.VersionTracking.Track();

            App.Logger().Trace("First installed build: " + Xamarin.Essentials.VersionTracking.FirstInstalledBuild);
            App.Logger().Trace("Current build: " + Xamarin.Essentials.VersionTracking.CurrentBuild);

            CleanUpJSRMixFiles();

            // Reuses the resume path, so first start also sets IsActive, resumes navigation and
            // initializes the theme.
            OnResume();

            var chartCustomizationsService = SimpleIoc.Default.GetInstance<IChartCustomizationsService>();
            ChartCustomizations = await chartCustomizationsService.GetAsync();

            // The initialization message waits two seconds after customizations have loaded.
            await Task.Delay(2000);

            if (!IsInitialized)
            {
                IsInitialized = true;
                App.Messenger.Send(new ApplicationInitializedMessage());
            }

            // Runs on every OnStart call, even when IsInitialized was already true.
            ChartBuilderEvents.TrackChartFontSize(ChartCustomizations.ChartFontSize);
        }

        protected override void OnSleep()
        {
            App.Logger().Trace("App going to Sleep!");

            IsActive = false;
            // IsActive is cleared before navigation is suspended, and OnResume reverses both
            // steps.
            Navigation.Suspend();
        }

        protected override async void OnResume()
        {
            App.Logger().Trace("App Resume!");

            IsActive = true;
            Navigation.Resume();

            var themeManager = SimpleIoc.Default.GetInstance<IThemeManager>();
            // The theme manager is re-initialized on every resume, not only at start.
            await themeManager.InitializeAsync();
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // Deep links are handed to the DeepLinkingService instance that RegisterServices
            // creates eagerly.
            await SimpleIoc.Default.GetInstance<DeepLinkingService>().DeepLinkReceivedAsync(uri);
        }

        /// <summary>
        /// Registrations without true are created lazily on the first GetInstance call, and
        /// SimpleIoc then returns that same cached instance for later lookups.
        /// </summary>
        private void RegisterServices()
        {
            var ioc = SimpleIoc.Default;

            ioc.Register<INavigationService, NavigationService>();
            ioc.Register<IThemeManager, ThemeManager>();
            ioc.Register<IClipboard, Utility.Clipboard>();
            ioc.Register<IFirstLaunchService, FirstLaunchService>();
            ioc.Register<ISkiaPaintProvider, SkiaPaintProvider>();
            ioc.Register<ISetlistBuilderService, SetlistBuilderService>();
            ioc.Register<IImageCacheService, ImageCacheService>();

            ioc.Register<IBrowseViewModel, BrowseViewModel>();
            ioc.Register<ISetlistTeamViewModel, SetlistTeamViewModel>();
            ioc.Register<ISetlistsViewModel, SetlistsViewModel>();
            ioc.Register<ISetlistViewModel, SetlistViewModel>();
            ioc.Register<IChartPreviewViewModel, ChartPreviewViewModel>();
            ioc.Register<ILoginViewModel, LoginViewModel>();
            ioc.Register<IOrganizationSelectionViewModel, OrganizationSelectionViewModel>();
            ioc.Register<IAccountSettingsViewModel, AccountSettingsViewModel>();
            ioc.Register<IFormsCreateAccountViewModel, CreateAccountViewModel>();
            ioc.Register<ISetlistOverviewViewModel, SetlistOverviewViewModel>();
            ioc.Register<IChartSettingsViewModel, ChartSettingsViewModel>();
            ioc.Register<IFormsHelpAndSupportViewModel, HelpAndSupportViewModel>();
            ioc.Register<IChartPreferencesViewModel, ChartPreferencesViewModel>();
            ioc.Register<ISetlistDetailsViewModel, SetlistDetailsViewModel>();
            ioc.Register<IInAppPurchaseViewModel, InAppPurchaseViewModel>();
            ioc.Register<IRequestAChartViewModel, RequestAChartViewModel>();
            ioc.Register<IArtistBrowseViewModel, ArtistBrowseViewModel>();
            ioc.Register<IArtistViewModel, ArtistViewModel>();
            ioc.Register<ISongBrowseListViewModel, SongBrowseViewModel>();
            ioc.Register<IAlbumBrowseViewModel, AlbumBrowseViewModel>();
            ioc.Register<IAlbumViewModel, AlbumViewModel>();
            ioc.Register<ILibraryViewModel, LibraryViewModel>();
            ioc.Register<IThemeGenreBrowseViewModel, ThemeGenreBrowseViewModel>();
            ioc.Register<ISetlistBuilderViewModel, SetlistBuilderViewModel>();
            ioc.Register<IExternalControllerViewModel, ExternalControllerViewModel>();
            ioc.Register<IOnboardingViewModel, OnboardingViewModel>();
            ioc.Register<IAboutViewModel, AboutViewModel>();
            ioc.Register<ISetlistNoteViewModel, SetlistNoteViewModel>();
            ioc.Register<IFirstLaunchViewModel, FirstLaunchViewModel>();
            ioc.Register<IAppThemeViewModel, AppThemeViewModel>();
            ioc.Register<ISubscriptionsViewModel, SubscriptionsViewModel>();
            ioc.Register<IPlaybackSyncViewModel, PlaybackSyncViewModel>();
            ioc.Register<IPlaybackSyncManualConnectViewModel, PlaybackSyncManualConnectViewModel>();
            ioc.Register<IServiceTimesViewModel, ServiceTimesViewModel>();
            ioc.Register<IServiceTimeDetailsViewModel, ServiceTimeDetailsViewModel>();
            ioc.Register<IDeveloperToolsViewModel, DeveloperToolsViewModel>();
            ioc.Register<IAnnotationsViewModel, AnnotationsViewModel>();
            ioc.Register<IUserInputViewModel, UserInputViewModel>();
            ioc.Register<IAdsViewModel, AdsViewModel>();
            ioc.Register<IPlaceholderSettingsViewModel, PlaceholderSettingsViewModel>();
            ioc.Register<IRehearsalMixViewModel, RehearsalMixViewModel>();
            ioc.Register<IArrangementsViewModel, ArrangementsViewModel>();

            // listeners are created right away so they start receiving messages
            ioc.Register<ReauthenticateMessageNotifier>(true);
            ioc.Register<InAppPurchaseRequiredListener>(true);
            ioc.Register<AddToSetlistRequestListener>(true);
            ioc.Register<AuthenticationChangedListener>(true);
            ioc.Register<WhatsNewNotificationService>(true);
            ioc.Register<DeepLinkingService>(true);
        }

        private async Task CleanAccountOnFirstUseAsync(IAccountProvider accountProvider)
        {
            // Relies on the first-launch service's check, so deletion happens only on a launch it
            // reports as the first.
            if (App.FirstLaunch.IsFirstTimeLaunchingApp())
            {
                App.Logger().Trace("App Launch: delete residual account information on first-time use");
                await accountProvider.DeleteAsync();
            }
        }

        private async void NavigateToFirstPage(AppShell shell, IAccountProvider accountProvider)
        {
            bool showFirstLaunch = App.FirstLaunch.ShouldShowFirstLaunchExperience();

            // The flag is set only after the first-launch route completes, and the main or login
            // route is skipped for this launch.
            if (showFirstLaunch)
            {
                await shell.GoToAsync("///firstlaunch");
                App.FirstLaunch.SetLaunchFlag("hasShownFirstLaunchExperienceBefore", true);
                return;
            }

            // The leading /// makes each destination an absolute Shell route that replaces the
            // navigation stack.
            string destination = accountProvider.IsAuthenticated ? "///main" : "///login";
            await shell.GoToAsync(destination);
        }

        /// <summary>
        /// Takes the page width minus 30, or half the width minus 30 for two columns; for example,
        /// a 400-wide page gives 370, or 170 in TwoColumn layout. MainPage must already be set, and
        /// before layout its Width is -1.
        /// </summary>
        private static double ResolveSectionWidth()
        {
            double width = Application.Current.MainPage.Width - 30d;

            // Until ChartCustomizations loads, the single-column width is used.
            if (ChartCustomizations != null && ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
            {
                width = Application.Current.MainPage.Width / 2d - 30d;
            }

            return width;
        }

        private void CleanUpJSRMixFiles()
        {
            var rehearsalMixFileService = SimpleIoc.Default.GetInstance<IRehearsalMixFileService>();
            rehearsalMixFileService.CleanUpJSRMixFiles();
        }

        /// <summary>
        /// Each constructor call is a static reference to a calendar type, which the linker sees
        /// and keeps in the build.
        /// </summary>
        private void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            new ChineseLunisolarCalendar();
            new GregorianCalendar();
            new HebrewCalendar();
            new HijriCalendar();
            new JapaneseCalendar();
            new JapaneseLunisolarCalendar();
            new JulianCalendar();
            new KoreanCalendar();
            new KoreanLunisolarCalendar();
            new PersianCalendar();
            new TaiwanCalendar();
            new TaiwanLunisolarCalendar();
            new ThaiBuddhistCalendar();
            new UmAlQuraCalendar();
        }
    }
}
