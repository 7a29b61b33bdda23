/*
 * Builds the whole playback-sync screen in code and installs it as the page content. Visibility,
 * text and commands all come from bindings against the page's binding context, so the parts show
 * or hide as PlaybackSyncViewModel properties and the SyncService.IsConnected path change. A
 * pull-to-refresh scroll area holds the offline note, the device-selection section and the
 * connected-device section. Below it sit the open-setlist button and two activity indicators.
 */
namespace ChartBuilder.XForms.Pages
{
    using Xamarin.Forms;

    using ChartBuilder.Core.Resources;
    using ChartBuilder.XForms.ViewModels;

    public partial class PlaybackSyncPage : MvvmContentPage
    {
        private void BuildLayout()
        {
            // The cast throws if this resource entry is not an IValueConverter. One converter
            // instance is shared by both bindings below that use it.
            var notConverter = (IValueConverter)Application.Current.Resources["bib"];
            var offlineLabel = new Label { Text = AppResources.OfflineChartBuilderMessageText };
            offlineLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaybackSyncViewModel.IsOffline));

            var connectionLayout = new StackLayout();
            // String paths such as SyncService.IsConnected are not checked at compile time, unlike
            // the nameof paths. A mistyped one only leaves the binding unresolved at runtime.
            connectionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncService.IsConnected", converter: notConverter));

            var noDevicesLayout = new StackLayout();
            // This layout and devicesLayout both follow HasDevices, this one through the converter
            // and devicesLayout directly.
            noDevicesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PlaybackSyncViewModel.HasDevices), converter: notConverter));
            noDevicesLayout.Children.Add(new Label { Text = AppResources.NoPlaybackDevicesText });
            var noDevicesHelpButton = new Button { Text = AppResources.HowToConnectText };
            noDevicesHelpButton.SetBinding(Button.CommandProperty, nameof(PlaybackSyncViewModel.OpenHowToConnectCommand));
            noDevicesLayout.Children.Add(noDevicesHelpButton);

            var devicesLayout = new StackLayout();
            devicesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaybackSyncViewModel.HasDevices));
            var devicesHelpButton = new Button { Text = AppResources.HowToConnectText };
            devicesHelpButton.SetBinding(Button.CommandProperty, nameof(PlaybackSyncViewModel.OpenHowToConnectCommand));
            var devicesHeader = new Label { Text = AppResources.AvailablePlaybackDevicesText };
            var devicesList = new CollectionView();
            devicesList.SetBinding(ItemsView.ItemsSourceProperty, nameof(PlaybackSyncViewModel.PlaybackDevices));
            // The factory builds a fresh PlaybackDeviceTemplate each time the CollectionView
            // creates an item view.
            devicesList.ItemTemplate = new DataTemplate(() => new PlaybackDeviceTemplate().LoadDataTemplate());
            devicesLayout.Children.Add(devicesHelpButton);
            devicesLayout.Children.Add(devicesHeader);
            devicesLayout.Children.Add(devicesList);

            // A StackLayout stacks its children in the order they are added, so these calls set
            // the top-to-bottom order on screen.
            connectionLayout.Children.Add(noDevicesLayout);
            connectionLayout.Children.Add(devicesLayout);
            var ipAddressButton = new Button { Text = AppResources.IPAddressManualText };
            ipAddressButton.Clicked += IpAddress_Tapped;
            connectionLayout.Children.Add(ipAddressButton);

            var connectedLayout = new StackLayout();
            connectedLayout.SetBinding(VisualElement.IsVisibleProperty, "SyncService.IsConnected");
            connectedLayout.Children.Add(new Label { Text = AppResources.ConnectedDeviceText });
            var disconnectButton = new Button { Text = AppResources.DisconnectText };
            disconnectButton.SetBinding(Button.CommandProperty, nameof(PlaybackSyncViewModel.DisconnectFromPlaybackDeviceCommand));
            disconnectButton.SetBinding(VisualElement.IsVisibleProperty, "SyncService.IsConnected");

            var setlistLayout = new StackLayout();
            // This layout needs HasDevices, while its inner setlistInfoLayout needs IsConnected,
            // so the setlist name and date show only when both hold and connectedLayout is
            // visible.
            setlistLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaybackSyncViewModel.HasDevices));
            var setlistInfoLayout = new StackLayout();
            setlistInfoLayout.SetBinding(VisualElement.IsVisibleProperty, "SyncService.IsConnected");
            var setlistNameLabel = new Label();
            // While ConnectedDevice is null this path cannot resolve, and the label shows no text.
            setlistNameLabel.SetBinding(Label.TextProperty, "SyncService.ConnectedDevice.SetlistName");
            var setlistDateLabel = new Label();
            setlistDateLabel.SetBinding(Label.TextProperty, "SyncService.ConnectedDevice.SetlistDate");
            setlistInfoLayout.Children.Add(setlistNameLabel);
            setlistInfoLayout.Children.Add(setlistDateLabel);
            setlistLayout.Children.Add(setlistInfoLayout);

            connectedLayout.Children.Add(disconnectButton);
            connectedLayout.Children.Add(setlistLayout);

            var contentLayout = new StackLayout();
            contentLayout.Children.Add(offlineLabel);
            contentLayout.Children.Add(connectionLayout);
            contentLayout.Children.Add(connectedLayout);

            // The ScrollView is nested inside the RefreshView so that pulling the scrollable
            // content runs RefreshDevicesCommand.
            var refreshView = new RefreshView { Content = new ScrollView { Content = contentLayout } };
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(PlaybackSyncViewModel.RefreshDevicesCommand));
            // The same IsBusy flag also drives both activity indicators below, whatever operation
            // set it.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PlaybackSyncViewModel.IsBusy));

            var openSetlistButton = new Button { Text = AppResources.OpenSetlistText };
            openSetlistButton.SetBinding(VisualElement.IsVisibleProperty, "SyncService.IsConnected");
            openSetlistButton.SetBinding(Button.CommandProperty, nameof(PlaybackSyncViewModel.OpenSetlistCommand));

            var openSetlistIndicator = new ActivityIndicator();
            openSetlistIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PlaybackSyncViewModel.IsBusy));

            var busyLayout = new StackLayout();
            busyLayout.SetBinding(VisualElement.IsVisibleProperty, "SyncService.IsConnected");
            var busyIndicator = new ActivityIndicator();
            // Unlike openSetlistIndicator, this indicator also binds IsVisible, and it sits inside
            // busyLayout, which additionally requires IsConnected.
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaybackSyncViewModel.IsBusy));
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PlaybackSyncViewModel.IsBusy));
            busyLayout.Children.Add(busyIndicator);

            var pageLayout = new StackLayout();
            pageLayout.Children.Add(refreshView);
            pageLayout.Children.Add(openSetlistButton);
            pageLayout.Children.Add(openSetlistIndicator);
            pageLayout.Children.Add(busyLayout);

            // Assigning Content replaces any earlier view tree, so each call installs a completely
            // new layout.
            Content = pageLayout;
        }
    }
}
