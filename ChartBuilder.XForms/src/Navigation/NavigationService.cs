/*
 * Navigation over Xamarin.Forms Shell, with a separate path for modal pages. NavigateToAsync takes
 * one of three paths: a new modal push (wrapped in a NavigationPage for host routes), a push
 * inside an already open modal NavigationPage, or Shell GoToAsync with the args appended as a
 * query string. Suspend makes NavigateToAsync store the first request and drop any later ones
 * until Resume replays it. A static busy flag, held for 200 ms after each call, drops overlapping
 * requests. _modalNavigation ties the paths together: it is set when a host modal opens and
 * cleared by DisposeModelNavigation or PopAllModalsAsync.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Pages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Navigation
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Resolved on every access, so it follows the current main page; it is null when that page
        /// is not an AppShell.
        /// </summary>
        AppShell _shell => Application.Current.MainPage as AppShell;
        /// <summary>
        /// The NavigationPage hosting the open modal stack, or null when none is open; while it is
        /// set, modal routes are pushed into it instead of opening a new modal.
        /// </summary>
        NavigationPage _modalNavigation = null;

        bool _isSuspended { get; set; } = false;
        /// <summary>
        /// The route, args and modal flag of the first request made while suspended are kept here
        /// until Resume replays them.
        /// </summary>
        string _suspendedRoute { get; set; } = null;
        Dictionary<string, string> _suspendedArgs { get; set; } = null;
        bool _suspendedModal { get; set; } = false;

        /// <summary>
        /// Static, so it is shared by every instance; it drops any NavigateToAsync call that starts
        /// while another is still in progress.
        /// </summary>
        static bool _isNavigating = false;

        public NavigationService()
        {
            ConfigureNavigationRoutePages();

            // On an authentication change, navigation is reset only if the shell's current item is
            // the main route.
            App.Messenger.Register<AuthenticationChangedMessage>(this, async (m) => await HandleAuthenticationChangedMessageAsync(m));
        }

        /// <summary>
        /// Maps route names to page types that Activator.CreateInstance builds for modal display,
        /// so these pages need a public parameterless constructor.
        /// </summary>
        readonly Dictionary<string, Type> _modalPageRoutes = new Dictionary<string, Type>();
        /// <summary>
        /// Modal routes listed here are wrapped in a NavigationPage, so other modal routes can then
        /// be pushed inside that same modal.
        /// </summary>
        readonly List<string> _modalNavigationHostRoutes = new List<string>();

        void ConfigureNavigationRoutePages()
        {
            //These routes get a navigational stack opened when shown.
            _modalNavigationHostRoutes.Add(NavigationRoutes.SetlistBuilderPage);
            _modalNavigationHostRoutes.Add(NavigationRoutes.SetlistDetailsPage);

            // A route opened with the modal flag must appear in this map; otherwise the dictionary
            // lookup in NavigateToAsync throws KeyNotFoundException.
            _modalPageRoutes.Add(NavigationRoutes.SetlistBuilderPage, typeof(SetlistBuilderPage));
            _modalPageRoutes.Add(NavigationRoutes.HelpAndSupportPage, typeof(HelpAndSupportPage));
            _modalPageRoutes.Add(NavigationRoutes.RequestAChartPage, typeof(RequestAChartPage));
            _modalPageRoutes.Add(NavigationRoutes.InAppPurchasePage, typeof(InAppPurchasePage));
            _modalPageRoutes.Add(NavigationRoutes.SetlistNotePage, typeof(SetlistNotePage));
            _modalPageRoutes.Add(NavigationRoutes.SetlistDetailsPage, typeof(SetlistDetailsPage));
            _modalPageRoutes.Add(NavigationRoutes.ChartPreviewPage, typeof(ChartPreviewPage));
            _modalPageRoutes.Add(NavigationRoutes.SetlistPickerPage, typeof(SetlistPickerPage));
            _modalPageRoutes.Add(NavigationRoutes.OrganizationSelectionPage, typeof(OrganizationSelectionPage));
            _modalPageRoutes.Add(NavigationRoutes.ServiceTimesPage, typeof(ServiceTimesPage));
            _modalPageRoutes.Add(NavigationRoutes.ServiceTimeDetailsPage, typeof(ServiceTimeDetailsPage));

            // These pages can be direct-linked in Shell. Must register all pages in Shell.
            Routing.RegisterRoute(NavigationRoutes.AccountSettingsPage, typeof(AccountSettingsPage));
            Routing.RegisterRoute(NavigationRoutes.ChartPreviewPage, typeof(ChartPreviewPage));
            Routing.RegisterRoute(NavigationRoutes.SurveyPage, typeof(SurveyPage));
            Routing.RegisterRoute(NavigationRoutes.SetlistOverviewPage, typeof(SetlistOverviewPage));
            Routing.RegisterRoute(NavigationRoutes.SetlistPage, typeof(SetlistPage));
            Routing.RegisterRoute(NavigationRoutes.ArtistPage, typeof(ArtistPage));
            Routing.RegisterRoute(NavigationRoutes.SongBrowsePage, typeof(SongBrowsePage));
            Routing.RegisterRoute(NavigationRoutes.AlbumPage, typeof(AlbumPage));
            Routing.RegisterRoute(NavigationRoutes.ExternalControllerPage, typeof(ExternalControllerPage));
            Routing.RegisterRoute(NavigationRoutes.AboutPage, typeof(AboutPage));
            Routing.RegisterRoute(NavigationRoutes.AppThemePage, typeof(AppThemePage));
            Routing.RegisterRoute(NavigationRoutes.SubscriptionsPage, typeof(SubscriptionsPage));
            Routing.RegisterRoute(NavigationRoutes.PlaybackSyncPage, typeof(PlaybackSyncPage));
            Routing.RegisterRoute(NavigationRoutes.OrganizationSelectionPage, typeof(OrganizationSelectionPage));
            Routing.RegisterRoute(NavigationRoutes.OnboardingPage, typeof(OnboardingPage));
            Routing.RegisterRoute(NavigationRoutes.DeveloperToolsPage, typeof(DeveloperToolsPage));
        }

        /// <summary>
        /// Without closeModalNavigation, pops one page from the first place that has one: the modal
        /// NavigationPage if open, else the top modal, else the Shell stack when it holds more than
        /// its root; otherwise nothing happens. With closeModalNavigation, only the top modal is
        /// popped, taking a modal NavigationPage with all its pages.
        /// </summary>
        public async Task GoBackAsync(bool closeModalNavigation = false)
        {
            if (closeModalNavigation == false)
            {
                if (_modalNavigation != null)
                {
                    await _modalNavigation.Navigation.PopAsync(false);
                }
                else if (RootNavigation.ModalStack.Count > 0)
                {
                    await PopModalAsync();
                }
                else if (RootNavigation.NavigationStack.Count > 1)
                {
                    await RootNavigation.PopAsync();
                }
            }
            else
            {
                if (RootNavigation.ModalStack.Count > 0)
                {
                    await PopModalAsync();
                }
            }
        }

        /// <summary>
        /// args is set as NavigationArgs on MvvmContentPage modals or appended as a query string to
        /// Shell routes.
        /// </summary>
        public async Task NavigateToAsync(string navigationRoute, Dictionary<string, string> args = null, bool modal = false)
        {
            if (_isSuspended)
            {
                // Only the first request made while suspended is kept; a later one is logged and
                // dropped instead of replacing it.
                if (!string.IsNullOrWhiteSpace(_suspendedRoute))
                {
                    App.Logger().Warn($"Ignoring subsequent navigation while suspended: {navigationRoute}");

                    return;
                }

                App.Logger().Trace($"Storing navigation to { navigationRoute } while suspended");

                _suspendedRoute = navigationRoute;
                _suspendedArgs = args;
                _suspendedModal = modal;

                return;
            }

            // Overlapping requests are dropped rather than queued, so the second of two quick
            // calls is lost.
            if (_isNavigating)
            {
                App.Logger().Warn($"Cancel navigation to {navigationRoute} - navigation is still busy");
                return;
            }

            _isNavigating = true;

            try
            {
                //Create new modal navigation stack
                if (modal && _modalNavigation == null)
                {
                    App.Logger().Trace($"Navigating to modal: {navigationRoute}");

                    // An unmapped route throws here; the finally block still clears the busy flag.
                    var page = (Page)Activator.CreateInstance(_modalPageRoutes[navigationRoute]);

                    if (page is MvvmContentPage mvvmPage)
                    {
                        mvvmPage.NavigationArgs = args;
                    }

                    // Non-host modal pages are pushed bare and leave _modalNavigation null, so the
                    // next modal request opens another modal on top of them.
                    if (_modalNavigationHostRoutes.Contains(navigationRoute))
                    {
                        //Create a navigation host for these pages in case they want to navigate in the modal.
                        _modalNavigation = new NavigationPage(page);
                        // Popped disposes each page popped inside the modal; Disappearing disposes
                        // the whole stack when the modal goes away, except while suspended.
                        _modalNavigation.Popped += ModalNavigation_Popped;
                        _modalNavigation.Disappearing += ModalNavigation_Disappearing;

                        page = _modalNavigation;
                    }

                    // The push is queued to the main thread and not awaited, so this method can
                    // return before the page is shown.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _shell.Navigation.PushModalAsync(page, true);
                    });
                }
                else
                {
                    // True only when a modal NavigationPage is open and the route is a modal
                    // route; in that case the route is pushed inside the modal even if the modal
                    // flag was false.
                    var modalNavigation = _modalNavigation != null && _modalPageRoutes.ContainsKey(navigationRoute);

                    //If we're not able to navigate by modal, let's close the overlay.
                    if (!modalNavigation && _modalNavigation != null)
                    {
                        App.Logger().Warn($"Navigating to {navigationRoute}, but modal stack wasn't disposed");
                        if (RootNavigation.ModalStack.Count > 0)
                        {
                            await PopModalAsync();
                        }
                        DisposeModelNavigation();
                    }

                    //Navigate within the overlay
                    if (modalNavigation)
                    {
                        App.Logger().Trace($"Navigating within modal: {navigationRoute}");

                        // Every modal route pushed inside the modal must map to an MvvmContentPage
                        // type, because the cast is what lets the args be attached.
                        var page = (MvvmContentPage)Activator.CreateInstance(_modalPageRoutes[navigationRoute]);
                        page.NavigationArgs = args;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _modalNavigation.Navigation.PushAsync(page, false);
                        });
                    }
                    else
                    {
                        // The logged query string comes from loggedArgs after CleanSensitiveData;
                        // the route itself is built from args below.
                        var loggedArgs = args.Clone();
                        loggedArgs.CleanSensitiveData();
                        App.Logger().Trace($"Shell Navigating to {navigationRoute}{loggedArgs.AsQueryString()}");

                        string queryString = args.AsQueryString();
                        navigationRoute += queryString;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _shell.GoToAsync(navigationRoute, true);
                        });
                    }
                }
            }
            finally
            {
                // The queued pushes are not awaited, so the flag stays set 200 ms longer; requests
                // in that window are dropped.
                await Task.Delay(200);
                _isNavigating = false;
            }
        }

        /// <summary>
        /// While suspended, NavigateToAsync stores the first request instead of navigating, and the
        /// modal Disappearing handler leaves _modalNavigation in place.
        /// </summary>
        public void Suspend()
        {
            App.Logger().Trace($"Suspending navigation");
            _isSuspended = true;
        }

        /// <summary>
        /// async void, so callers cannot await the replay or catch its exceptions. The stored
        /// request is cleared after NavigateToAsync returns, so if the busy flag is still set, the
        /// replay is dropped and the request is lost.
        /// </summary>
        public async void Resume()
        {
            App.Logger().Trace($"Resuming navigation");

            _isSuspended = false;

            if (!string.IsNullOrWhiteSpace(_suspendedRoute))
            {
                App.Logger().Trace($"Navigating to stored route: {_suspendedRoute}");

                await NavigateToAsync(_suspendedRoute, _suspendedArgs, _suspendedModal);

                _suspendedRoute = null;
                _suspendedArgs = null;
                _suspendedModal = false;
            }
        }

        /// <summary>
        /// Disposes each MvvmContentPage popped off the modal NavigationPage; other page types are
        /// left as they are.
        /// </summary>
        void ModalNavigation_Popped(object sender, NavigationEventArgs e)
        {
            if (e.Page is MvvmContentPage page)
            {
                page.Dispose();
            }
        }

        /// <summary>
        /// Outside suspension, the modal going away disposes its remaining pages and clears
        /// _modalNavigation, so the next modal request opens a new one.
        /// </summary>
        void ModalNavigation_Disappearing(object sender, EventArgs e)
        {
            if (_isSuspended)
            {
                App.Logger().Info($"Not resetting modal navigation because NavigationService is suspended");
            }
            else
                DisposeModelNavigation();
        }



        /// <summary>
        /// Disposes every page still on the modal stack, detaches both handlers and clears
        /// _modalNavigation, and does nothing when none is stored; the typed foreach requires every
        /// page on the stack to be an MvvmContentPage.
        /// </summary>
        void DisposeModelNavigation()
        {
            if (_modalNavigation != null)
            {
                App.Logger().Trace($"Resetting modal navigation");

                foreach (MvvmContentPage page in _modalNavigation.Pages)
                {
                    page.Dispose();
                }

                _modalNavigation.Popped -= ModalNavigation_Popped;
                _modalNavigation.Disappearing -= ModalNavigation_Disappearing;

                _modalNavigation = null;
            }
        }

        /// <summary>
        /// Re-read from Shell.Current on each access.
        /// </summary>
        INavigation RootNavigation => ResolveAppShellNavigationRoot();

        INavigation ResolveAppShellNavigationRoot()
        {
            // Shell will still contain pushed pages that haven't been navigated to directly in Shell.
            // For auto popping to work properly, we also need to check the navigation stack.
            return Shell.Current.Navigation;
        }

        /// <summary>
        /// Queues the pop to the main thread and returns a completed task at once, so awaiting it
        /// does not wait for the pop.
        /// </summary>
        public Task PopToRootAsync()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await RootNavigation.PopToRootAsync();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// This will fully close all modal pages
        /// </summary>
        public async Task PopAllModalsAsync()
        {
            // Don't use PopToRootAsync on ModalStack. This will pop underlying modal pages under a navigation popup.
            try
            {
                // Pops one modal at a time, looping as many times as the stack held at the start;
                // each modal NavigationPage goes as a whole.
                for (int i = RootNavigation.ModalStack.Count; i > 0; i--)
                {
                    await RootNavigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                // A failed pop ends the loop, so any remaining modals stay open.
                App.Logger().Error(ex, "Error closing all modal pages");
            }
            finally
            {
                // Cleared even when popping failed, so the next modal request opens a new modal.
                _modalNavigation = null;
            }
        }

        /// <summary>
        /// Keeps Shell navigation stack clear, preventing flyout junk.
        /// </summary>
        public async Task NavigateToTabRootAsync(string navigationRoute)
        {
            // The three-slash prefix makes this an absolute Shell route, so the current stack is
            // replaced by the route's root.
            await _shell.GoToAsync($"///{navigationRoute}", true);
        }

        /// <summary>
        /// When performing a login, drop all navigation to allow the user to login and start over.
        /// Otherwise, people will need to close the app, restart it, and flipism everywhere to remove the popup, which is not very realistic.
        /// </summary>
        async Task HandleAuthenticationChangedMessageAsync(AuthenticationChangedMessage message)
        {
            // Only resets when the current shell item's route is "main"; on any other item the
            // message has no effect.
            if (_shell.CurrentItem.Route == "main") await ResetAppShellNavigationAsync();
        }

        /// <summary>
        /// Resets any tab stacking, popups, and modals.
        /// </summary>
        Task ResetAppShellNavigationAsync()
        {
            // Queued to the main thread and not awaited: all modals are popped first, then every
            // item of every shell item is popped to its root.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopAllModalsAsync();
                var appShell = Shell.Current;

                foreach (var tabBar in appShell.Items)
                {
                    foreach (var tab in tabBar.Items)
                    {
                        await tab.Navigation.PopToRootAsync();
                    }
                }
            });
            return Task.CompletedTask;
        }

        //Pops a page in a sane way
        async Task PopModalAsync()
        {
            // Temporary Fix: For an unknown reason, the UI doesn't update the current tab after a modal closes on iOS.
            // This is observable w/ if there is a pushed page on the first tab.
            await RootNavigation.PopModalAsync();

            // We'll fix this by forcing the view to reflow.
            if (Device.RuntimePlatform == Device.iOS && RootNavigation.ModalStack.Count == 0 && _shell.CurrentPage is MvvmContentPage page)
            {
                // Runs only on iOS, once no modal remains and the current shell page is an
                // MvvmContentPage.
                page.OnAppearingAfterModalPop();
            }
        }
    }
}
