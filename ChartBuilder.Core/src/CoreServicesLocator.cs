/*
 * Builds the app's object graph in the MVVM Light SimpleIoc default container by mapping
 * interfaces for app state, messaging, store review, logging and analytics, HTTP API clients,
 * repositories, domain services and billing to their implementations. Nearly every mapping is a
 * lazy singleton that SimpleIoc constructs on the first GetInstance call, filling its constructor
 * parameters from the same container. IMessenger, IStoreReview and IInAppBilling are registered
 * only when absent, so a platform host can supply its own first. The final group is created
 * eagerly, so RegisterServices must run once at startup, after any platform overrides and before
 * anything resolves services.
 */
using ChartBuilder.Core.API;
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Managers;
using System.Net.Http;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Logging;
using GalaSoft.MvvmLight.Messaging;
using Plugin.StoreReview;
using Plugin.StoreReview.Abstractions;
using ChartBuilder.Core.Analytics;
using Plugin.InAppBilling;

namespace ChartBuilder.Core
{
    public static class CoreServicesLocator
    {
        /// <summary>
        /// Interface-to-class mappings without the true flag are lazy, so their relative order here
        /// does not matter; only the eagerly created types at the end rely on everything they
        /// depend on already being mapped.
        /// </summary>
        public static void RegisterServices()
        {
            SimpleIoc.Default.Register<IApplicationStateProvider, ApplicationStateProvider>();

            // Check registration for - we might have already registered an alternative messenger
            if (!SimpleIoc.Default.IsRegistered<IMessenger>())
            {
                // Factory registration: the lambda runs on first resolution and SimpleIoc keeps
                // the returned instance, so every consumer shares Messenger.Default. Registering a
                // second factory for the same type would throw, which is what the IsRegistered
                // guard avoids.
                SimpleIoc.Default.Register<IMessenger>(
                    () => Messenger.Default);
            }

            // Check registration for - we might have already registered an alternative
            // store provider
            if (!SimpleIoc.Default.IsRegistered<IStoreReview>())
            {
                // The lambda defers reading CrossStoreReview.Current until IStoreReview is first
                // resolved rather than reading it during registration.
                SimpleIoc.Default.Register<IStoreReview>(
                    () => CrossStoreReview.Current);
            }
           

            //Logging
            SimpleIoc.Default.Register<ISessionLog, NLogSessionLog>();
            SimpleIoc.Default.Register<IAppCenterManager, AppCenterManager>();
            SimpleIoc.Default.Register<IAppAnalytics, AppCenterAnalytics>();
            SimpleIoc.Default.Register<IAppCrashReporting, AppCenterCrashReporting>();
            SimpleIoc.Default.Register<ILogger, NLogLogger>();
            SimpleIoc.Default.Register<ILogManager, NLogManager>();

            //HTTP
            SimpleIoc.Default.Register<IFactory<HttpClient>, HttpClientFactory>();
            // Each API client is a single shared instance; any of them that asks for
            // IFactory<HttpClient> in its constructor receives the HttpClientFactory mapped just
            // above.
            SimpleIoc.Default.Register<IChartBuilderAPI, ChartBuilderAPI>();
            SimpleIoc.Default.Register<IDralalioAPI, DralalioAPI>();
            SimpleIoc.Default.Register<IPlaybackSyncAPI, PlaybackSyncAPI>();
            SimpleIoc.Default.Register<ICloudChartsAPI, CloudChartsAPI>();
            SimpleIoc.Default.Register<IAnnotationAPI, AnnotationAPI>();
            SimpleIoc.Default.Register<IRehearsalMixAPI, RehearsalMixAPI>();
            SimpleIoc.Default.Register<IArrangementsAPI, ArrangementsAPI>();

            SimpleIoc.Default.Register<IApiProcessor, ApiProcessor>();

            //Data
            SimpleIoc.Default.Register<IAccountSettingsRepository, AccountSettingsRepository>();
            // Repositories are singletons as well, so every service resolving one shares the same
            // instance and whatever state it holds.
            SimpleIoc.Default.Register<ISetlistRepository, SetlistRepository>();
            SimpleIoc.Default.Register<IModifiedSetlistRepository, ModifiedSetlistRepository>();
            SimpleIoc.Default.Register<IChartCustomizationsRepository, ChartCustomizationsRepository>();
            SimpleIoc.Default.Register<IChartAttributeSettingsRepository, ChartAttributeSettingsRepository>();
            SimpleIoc.Default.Register<IChartRepository, ChartRepository>();
            SimpleIoc.Default.Register<IUserNotificationFlagRepository, UserNotificationFlagRepository>();
            SimpleIoc.Default.Register<INavigationDeviceRepository, NavigationDeviceRepository>();
            SimpleIoc.Default.Register<IAnnotationRepository, AnnotationRepository>();
            SimpleIoc.Default.Register<IAnnotationsPreferencesRepository, AnnotationsPreferencesRepository>();
            SimpleIoc.Default.Register<IRehearsalMixSongDetailsRepository, RehearsalMixSongDetailsRepository>();
            SimpleIoc.Default.Register<IRehearsalMixStemFileInfoRepository, RehearsalMixStemFileInfoRepository>();
            SimpleIoc.Default.Register<IRehearsalMixCustomizationsRepository, RehearsalMixCustomizationsRepository>();
            SimpleIoc.Default.Register<IPdfRepository, PdfRepository>();
            SimpleIoc.Default.Register<IArrangementRepository, ArrangementRepository>();
            SimpleIoc.Default.Register<IPlaceholderRepository, PlaceholderRepository>();

            //Services
            SimpleIoc.Default.Register<IDralalioService, DralalioService>();
            SimpleIoc.Default.Register<IReferenceDataService, ReferenceDataService>();
            SimpleIoc.Default.Register<IAccountSettingsService, AccountSettingsService>();
            SimpleIoc.Default.Register<IChartService, ChartService>();
            SimpleIoc.Default.Register<ITransposerService, TransposerService>();
            SimpleIoc.Default.Register<IChartCustomizationsService, ChartCustomizationsService>();
            SimpleIoc.Default.Register<IRehearsalMixCustomizationsService, RehearsalMixCustomizationsService>();
            SimpleIoc.Default.Register<IChartSettingsService, ChartSettingsService>();
            SimpleIoc.Default.Register<ISetlistService, SetlistService>();
            SimpleIoc.Default.Register<IAnnotationService, AnnotationService>();
            SimpleIoc.Default.Register<ISuperscriptor, Superscriptor>();
            SimpleIoc.Default.Register<IAccountProvider, AccountProvider>();
            SimpleIoc.Default.Register<IAuthenticationService, AuthenticationService>();
            SimpleIoc.Default.Register<IHelpService, HelpService>();
            // Caching is in memory and, as a singleton, the same cache instance is shared by every
            // service that resolves ICacheService.
            SimpleIoc.Default.Register<ICacheService, InMemoryCacheService>();
            SimpleIoc.Default.Register<IDtoParsingService, DtoParsingService>();
            SimpleIoc.Default.Register<INavigationDeviceManager, NavigationDeviceManager>();
            SimpleIoc.Default.Register<IUserNotificationFlagService, UserNotificationFlagService>();
            SimpleIoc.Default.Register<IAccountRefreshService, AccountRefreshService>();
            SimpleIoc.Default.Register<ISubscriptionStateUpdateService, SubscriptionStateUpdateService>();
            SimpleIoc.Default.Register<IMidiMessageNotifier, MidiMessageNotifier>();
            SimpleIoc.Default.Register<IUserScreenCaptureNotifier, UserScreenCaptureNotifier>();
            SimpleIoc.Default.Register<IWebSocketManager, WebSocketManager>();
            SimpleIoc.Default.Register<IRepositoryService, RepositoryService>();
            SimpleIoc.Default.Register<IApiEnvironmentService, ApiEnvironmentService>();
            SimpleIoc.Default.Register<IConnectivityService, ConnectivityService>();
            SimpleIoc.Default.Register<IAnnotationsPreferencesService, AnnotationsPreferencesService>();
            SimpleIoc.Default.Register<IRehearsalMixService, RehearsalMixService>();
            SimpleIoc.Default.Register<IFileService, FileService>();
            SimpleIoc.Default.Register<IArrangementsService, ArrangementsService>();
            SimpleIoc.Default.Register<IPlaybackSyncService, PlaybackSyncService>();

            // Billing
            SimpleIoc.Default.Register<IBillingService, BillingService>();

            // Check registration for - we might have already registered an alternative
            // billing service
            if (!SimpleIoc.Default.IsRegistered<IInAppBilling>())
            {
                // This guard has to stay before the eager ChartBuilderBillingService registration
                // below, because any IInAppBilling that class takes in its constructor must
                // already be resolvable when it is built.
                SimpleIoc.Default.Register<IInAppBilling>(()
                        => CrossInAppBilling.Current);
            }

            // Passing true makes SimpleIoc construct the instance immediately, resolving its
            // constructor dependencies on the spot; a dependency that is not yet registered would
            // make this call throw, which is why eager registrations come last.
            SimpleIoc.Default.Register<IChartBuilderBillingService, ChartBuilderBillingService>(true);

            // Utility services used throughout the application
            SimpleIoc.Default.Register<ApiServiceCallFailedNotifier>(true);
            // Like the entry above it, these concrete types are registered without an interface
            // and created immediately, so the container holds a live instance of each from startup
            // even if nothing ever resolves it.
            SimpleIoc.Default.Register<ContentExpiredNotifier>(true);
            SimpleIoc.Default.Register<SubscriptionExpiryNotifier>(true);
            SimpleIoc.Default.Register<DeviceLowStorageNotifier>(true);
            SimpleIoc.Default.Register<AppReviewService>(true);
            SimpleIoc.Default.Register<RehearsalMixFileCleanupService>(true);
            SimpleIoc.Default.Register<AnnotationsSyncService>(true);
        }
    }
}
