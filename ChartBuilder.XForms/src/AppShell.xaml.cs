/*
 * Hosts the app's Shell: first-launch, login and register items, plus a four-tab bar whose
 * selected tab is mirrored into CurrentTab through a XAML binding. Each tab change saves its index
 * through the account settings service. Messenger subscriptions let other code open a setlist,
 * open its overview, or go to any route. OnNavigating disposes the page on top of the stack when a
 * pop starts.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms
{
    public partial class AppShell
    {
        readonly IAccountSettingsService _accountSettingsService;
        AppShellViewModel _viewModel;
        /// <summary>
        /// Backing field for CurrentTab. The XAML binds the tab bar's CurrentItem to that property.
        /// </summary>
        Xamarin.Forms.ShellSection _currentTab;

        /// <summary>
        /// Referenced from the XAML as AutomationId values, so UI tests can find each tab.
        /// </summary>
        public static class AutomationKeys
        {
            public static string BrowseTab = nameof(BrowseTab);
            public static string LibraryTab = nameof(LibraryTab);
            public static string SetlistsTab = nameof(SetlistsTab);
            public static string AccountTab = nameof(AccountTab);
        }

        public Xamarin.Forms.ShellSection CurrentTab
        {
            get => _currentTab;
            set
            {
                // Skips setting the same tab again, so the index is not saved again for an
                // unchanged selection.
                if (Equals(_currentTab, value))
                    return;

                _currentTab = value;
                // Starts the save before raising PropertyChanged. The save is not awaited here.
                OnCurrentTabChanged();
                OnPropertyChanged();
            }
        }

        public AppShell(int initialTabIndex)
        {            
            _accountSettingsService = SimpleIoc.Default.GetInstance<IAccountSettingsService>();
            _viewModel = new AppShellViewModel();
            BindingContext = _viewModel;

            InitializeComponent();
            // initialTabIndex must be a valid index into the four tabs (0 to 3). Any other value
            // throws before the messenger handlers are registered.
            _tabBar.CurrentItem = _tabBar.Items[initialTabIndex];

            // Registered after InitializeComponent, so _tabBar and _setlistTab already exist when
            // a message arrives.
            App.Messenger.Register<SetlistOpenRequestMessage>(this, OnOpenSetlistRequest);
            App.Messenger.Register<NavigationRequestMessage>(this, OnNavigationRequest);
        }

        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);

            // special case here to handle when we are navigating to the first launch page. We need to show the status bar.
            if(args.Target.Location.OriginalString == "///main")
            {
                var statusBarService = SimpleIoc.Default.GetInstance<IStatusBarService>();
                statusBarService.ShowStatusBar();
            }

            // in this case we are popping from the navigation stack(active backwards). We need to fire the dispose command as we 
            // won't be able to track it
            if (args.Source == ShellNavigationSource.Pop || 
                args.Source == ShellNavigationSource.PopToRoot)
            {
                App.Logger().Trace($"Closing Page: {args.Current.Location}");
                Xamarin.Forms.Page page;

                // The pop has not happened yet, so the top modal page is the one closing if any
                // modal is open. Otherwise it is the last page in the navigation stack of the tab
                // popped, which is not the current one when every tab is reset on an account change.
                var navigation = _tabBar.Items.FirstOrDefault(t => args.Target?.Location.OriginalString == $"//{_tabBar.Route}/{t.Route}")?.Navigation ?? Shell.Current.Navigation;
                if (Shell.Current.Navigation.ModalStack.Count > 0)
                    page = Shell.Current.Navigation.ModalStack[Shell.Current.Navigation.ModalStack.Count - 1];
                else
                    page = navigation.NavigationStack[navigation.NavigationStack.Count - 1];

                // Only MvvmContentPage instances are disposed. Other page types are left alone.
                if (page is MvvmContentPage contentPageVm)
                {
                    contentPageVm.Dispose();
                }
            }
        }

        async void OnCurrentTabChanged()
        {
            // Gives the tab's position in the bar. For example, the Setlists tab saves 2, and a
            // section not in the bar gives -1.
            var selectedTabIndex = _tabBar.Items.IndexOf(CurrentTab);
            await _accountSettingsService.SaveSelectedTabIndexAsync(selectedTabIndex);
        }

        void OnOpenSetlistRequest(SetlistOpenRequestMessage message)
        {
            // The work is marshalled to the main thread because it changes the selected tab and
            // navigates.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Switches to the setlist tab first, so the navigation below runs in that tab's
                // stack.
                if (_tabBar.CurrentItem != _setlistTab)
                {
                    _tabBar.CurrentItem = _setlistTab;
                }

                if (message.ShowOverview)
                {
                    var navigationArgs = new SetlistOverviewPageNavigationArgs(message.SetlistID, message.Version,
                        message.Title, showDemoSetlist: message.ShowDemoSetlist).ToNavigationArgs();

                    // pop to root before hand just so we are replacing the content view
                    await CurrentItem.Navigation.PopToRootAsync();

                    // then navigate to the setlist overview page so that the back button goes to root page
                    await FormsApp.Navigation.NavigateToAsync("setlistOverview", navigationArgs);
                    return;
                }

                var args = new SetlistPageNavigationArgs(message.SetlistID, message.Version, message.SelectedSetlistSongID, message.SyncWithPlayback, true, message.ShowDemoSetlist, message.AutoUpdateSetlist);
                var navigationArgs2 = args.ToNavigationArgs();

                // the user could be currently on the setlist page. If this is the case then we will need to
                // refresh and load the new setlist
                var presentedPage = (CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage;
                // If a SetlistPage is already showing, it reloads with the new arguments instead
                // of pushing a second page.
                if (presentedPage is SetlistPage setlistPage)
                {
                    await setlistPage.ViewModel.InitializeAsync(navigationArgs2);
                }
                else
                {
                    await FormsApp.Navigation.NavigateToAsync("setlist", navigationArgs2);
                } 
            });
        }

        async void OnNavigationRequest(NavigationRequestMessage message)
        {
            // Passes the message's route and arguments through unchanged.
            await FormsApp.Navigation.NavigateToAsync(message.NavigationRoute, message.NavigationArgs);
        }
    }
}
