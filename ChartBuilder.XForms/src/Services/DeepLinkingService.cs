/*
 * Handles incoming deep-link URLs: each link is recorded for analytics and kept in _uriOpened,
 * then either handled at once or parked until ApplicationInitializedMessage arrives, at which
 * point OnApplicationInitializedAsync replays it. HandleDeepLinkAsync matches a few fixed routes
 * to analytics events or messenger messages and sends anything else to RouteDeepLinkAsync. Only
 * routes beginning with "setlist" go further: the query is parsed into a setlist ID and version,
 * and a SetlistOpenRequestMessage is sent. If the user is not signed in, a one-shot
 * LoggedInMessage handler is registered first and a login is requested, so navigation happens
 * after sign-in.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Services
{
    public class DeepLinkingService
    {
        private readonly IAccountProvider _accountProvider;

        /// <summary>
        /// Set only by OnApplicationInitializedAsync; while false, incoming links are stored and
        /// not handled.
        /// </summary>
        private bool _isAppInitialized;

        /// <summary>
        /// Holds the latest link received; a second link that arrives before initialization
        /// replaces the first, so only the last one is replayed.
        /// </summary>
        private Uri _uriOpened;

        public DeepLinkingService(IAccountProvider accountProvider)
        {
            _accountProvider = accountProvider;
            // The messenger does not replay past messages, so an initialization message sent
            // before this service is constructed is never seen here and parked links stay
            // unhandled.
            App.Messenger.Register<ApplicationInitializedMessage>(this, async m => await OnApplicationInitializedAsync(m));
        }

        public async void DeepLinkReceived(string url)
        {
            // Only absolute URIs are accepted; a string without a scheme, such as
            // "setlist?setlistid=5", fails to parse and is only logged.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                await DeepLinkReceivedAsync(uri);
            }
            else
            {
                App.Logger(nameof(DeepLinkingService), nameof(DeepLinkReceived)).Warn($"Failed to parse deep link: {url}");
            }
        }

        public async Task DeepLinkReceivedAsync(Uri uri)
        {
            App.Analytics.TrackEventWithProperty("UserOpensAppFromLink", "url", uri.ToString());
            // Stored even when the link is handled immediately.
            _uriOpened = uri;
            if (_isAppInitialized)
            {
                await HandleDeepLinkAsync(uri);
            }
            else
            {
                App.Logger(nameof(DeepLinkingService), nameof(DeepLinkReceivedAsync)).Trace($"Processing deep link postponed because app is not initialized", uri);
            }
        }

        private async Task HandleDeepLinkAsync(Uri uri)
        {
            try
            {
                string navigationRoute = uri.ToString().Replace("chartbuilder://", "");
                // Drops the leading '?', so the example query becomes "setlistID=12&version=3"; an
                // empty query stays empty.
                string query = (uri.Query.Any() ? uri.Query.Substring(1) : uri.Query);
                // These cases match only the exact text, including the trailing slash and with no
                // query; any other form falls through to the default branch.
                switch (navigationRoute)
                {
                    case "log-video-view-demo/":
                        App.Analytics.TrackEvent(ChartBuilderEvents.DEMO_MODE_AD_VIEWED);
                        break;
                    case "load-demo-setlist/":
                        App.Messenger.Send(new NavigateToDemoSetlistMessage());
                        break;
                    case "close-ads-window/":
                        App.Messenger.Send(new CloseAdMessage());
                        break;
                    default:
                        await RouteDeepLinkAsync(navigationRoute, query);
                        break;
                }
            }
            catch (Exception ex)
            {
                App.Logger(nameof(DeepLinkingService), nameof(HandleDeepLinkAsync)).Error(ex, $"Processing deep link failed");
            }
        }

        private async Task RouteDeepLinkAsync(string navigationRoute, string query)
        {
            App.Logger(nameof(DeepLinkingService), nameof(RouteDeepLinkAsync)).Trace($"Processing deep link for navigationRoute: {navigationRoute} and query: {query}");
            // Lowercasing makes the prefix test case-insensitive, so "SetList?..." is also routed.
            navigationRoute = navigationRoute.ToLower();
            if (navigationRoute.StartsWith("setlist"))
            {
                await RouteToSetlistAsync(query);
            }
        }

        private async Task RouteToSetlistAsync(string query)
        {
            App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Routing to setlist from deep link");
            // Each pair is split on '=', with the key lowercased and the value taken from the last
            // piece: "setlistID=12&version=3" gives {setlistid:"12", version:"3"}, and "a=b=c"
            // gives a→"c". An empty query yields one entry with an empty key, so the setlistid
            // lookup fails.
            var args = query.Split('&').Select(x => x.Split('=')).ToDictionary(x => x.FirstOrDefault().ToLower(), x => x.LastOrDefault());
            if (args.TryGetValue("setlistid", out string setlistIDArg))
            {
                if (!args.TryGetValue("version", out string versionArg))
                {
                    App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Routing to setlist: version defaulted to 0 because arg was not found");
                    // A missing version means version 0 is requested.
                    versionArg = "0";
                }

                // Both values must be ints; "setlistid=abc" stops here and only logs.
                if (int.TryParse(setlistIDArg, out int setlistID) && int.TryParse(versionArg, out int version))
                {
                    if (_accountProvider.IsAuthenticated)
                    {
                        NavigateToSetlist(setlistID, version);
                    }
                    else
                    {
                        App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Navigating to setlist from deep link postponed because user is not authenticated");
                        // Registered before the login prompt so that a LoggedInMessage sent during
                        // login is not missed; keepTargetAlive holds a strong reference to this
                        // handler until it runs.
                        App.Messenger.Register<LoggedInMessage>(this, async _ =>
                        {
                            // Removing every LoggedInMessage registration for this service makes
                            // the handler run once, so later logins do not reopen the setlist.
                            App.Messenger.Unregister<LoggedInMessage>(this);
                            App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Navigating to setlist from deep link now that user is authenticated");
                            NavigateToSetlist(setlistID, version);
                        }, keepTargetAlive: true);
                        await ShowLoginAsync();
                    }
                }
                else
                {
                    App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Routing to setlist failed because int parsing failed");
                }
            }
            else
            {
                App.Logger(nameof(DeepLinkingService), nameof(RouteToSetlistAsync)).Trace($"Routing to setlist failed because setlistID arg was not found");
            }
        }

        private void NavigateToSetlist(int setlistID, int version)
        {
            App.Messenger.Send(new SetlistOpenRequestMessage(setlistID, version, null, 0, false, true, false, true));
        }

        private async Task ShowLoginAsync()
        {
            // When offline, no login is attempted; the user sees a dialog, and the registered
            // LoggedInMessage handler stays in place until a later login.
            if (App.Connectivity.IsConnected)
            {
                App.Logger(nameof(DeepLinkingService), nameof(ShowLoginAsync)).Trace($"Prompting user to login");
                App.Reauthenticate();
            }
            else
            {
                App.Logger(nameof(DeepLinkingService), nameof(ShowLoginAsync)).Trace($"User cannot be prompted to login because app is offline");
                // Passing null for cancel and destructive leaves only the localized OK button in
                // FormsUserNotifier.
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineLoginMessageText, AppResources.OfflineChartBuilderMessageText, "OK", null, null);
            }
        }

        private async Task OnApplicationInitializedAsync(ApplicationInitializedMessage message)
        {
            // Set before the replay so that a link arriving during the replay is handled directly
            // rather than parked.
            _isAppInitialized = true;
            if (_uriOpened != null)
            {
                App.Logger(nameof(DeepLinkingService), nameof(OnApplicationInitializedAsync)).Trace($"Processing deep link because app is now initialized", _uriOpened);
                await HandleDeepLinkAsync(_uriOpened);
            }
        }
    }
}
