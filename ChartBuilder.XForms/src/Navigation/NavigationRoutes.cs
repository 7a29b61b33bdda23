/*
 * Route name constants used by NavigationService and Shell. Values beginning with three slashes
 * are absolute Shell routes, which replace the current navigation stack when passed to GoToAsync.
 * The other values are relative names that NavigationService registers with Routing or maps to
 * modal page types.
 */
namespace ChartBuilder.XForms.Navigation
{
    public class NavigationRoutes
    {
        public const string BrowsePage = "browse";
        public const string SetlistsPage = "setlists";
        public const string LibraryPage = "library";
        public const string AccountSettingsPage = "accountSettings";
        public const string RootFirstLaunchPage = "///firstlaunch";
        public const string RootLoginPage = "///login";
        public const string RootCreateAccountPage = "///register";
        public const string RootMainPage = "///main";
        /// <summary>
        /// Absolute route with two segments, accountSettings then playbackSync; NavigationService
        /// registers both segment names as Shell routes.
        /// </summary>
        public const string DirectToPlaybackSettings = "///accountSettings/playbackSync";
        public const string SetlistPickerPage = "setlistPicker";
        public const string SetlistPage = "setlist";
        /// <summary>
        /// Registered with Shell routing and also mapped as a modal page in NavigationService, so
        /// it can be reached either way depending on the modal flag; OrganizationSelectionPage is
        /// set up the same way.
        /// </summary>
        public const string ChartPreviewPage = "chartPreview";
        public const string OrganizationSelectionPage = "organizationSelection";
        public const string SurveyPage = "surveyPage";
        public const string SetlistOverviewPage = "setlistOverview";
        public const string HelpAndSupportPage = "helpAndSupport";
        public const string SetlistDetailsPage = "setlistDetails";
        public const string InAppPurchasePage = "inAppPurchase";
        public const string RequestAChartPage = "requestAChart";
        public const string ArtistPage = "artist";
        public const string SongBrowsePage = "songBrowse";
        public const string AlbumPage = "album";
        public const string ExternalControllerPage = "externalController";
        public const string OnboardingPage = "welcome";
        /// <summary>
        /// This route and SetlistDetailsPage are the ones NavigationService wraps in their own
        /// NavigationPage when shown modally, so that further modal routes can be pushed inside
        /// them.
        /// </summary>
        public const string SetlistBuilderPage = "setlistBuilder";
        public const string AboutPage = "about";
        public const string SetlistNotePage = "setlistNote";
        public const string AppThemePage = "appTheme";
        public const string SubscriptionsPage = "subscriptions";
        public const string PlaybackSyncPage = "playbackSync";
        public const string ServiceTimesPage = "servicesTimes";
        public const string ServiceTimeDetailsPage = "serviceTimeDetails";
        public const string PdfPreviewPage = "PdfPreviewPage";
        public const string DeveloperToolsPage = "developerTools";
    }
}
