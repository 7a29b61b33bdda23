/*
 * Builds, in code, the visual tree for one row of the playback device list. The row is a
 * two-column grid: the left column shows the host device and the setlist name with its date, and
 * the right column shows a checkmark or a spinner depending on the connection state. Tapping the
 * row calls the page view model's connect command and passes the row's own item. Colors are set as
 * dynamic resources, so theme changes reach rows that already exist.
 */
using System;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Resources;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlFilePath("Pages\\PlaybackSyncPage.xaml")]
    public partial class PlaybackSyncPage : MvvmContentPage
    {
        private sealed partial class PlaybackDeviceTemplate
        {
            /// <summary>
            /// Creates a new, unshared set of views on each call, so every list row gets its own
            /// grid, gesture and triggers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.Start
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var tapGesture = new TapGestureRecognizer();
                // The row's binding context is the device item, not the page. The binding
                // therefore finds the ancestor PlaybackSyncPage and reads the command from that
                // page's BindingContext.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.ConnectToPlaybackDeviceCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PlaybackSyncPage))));
                // The path "." passes the whole item bound to this row as the command argument.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                var detailsLayout = new StackLayout
                {
                    Padding = new Thickness(16, 16, 0, 16),
                    VerticalOptions = LayoutOptions.Start
                };

                // Limits the text to one line with tail truncation, so a long host name ends in an
                // ellipsis instead of wrapping and making the row taller.
                var hostLabel = new Label
                {
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                hostLabel.SetBinding(Label.TextProperty, "PlaybackHostDevice");
                detailsLayout.Children.Add(hostLabel);

                var setlistLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var setlistLabel = new Label();
                setlistLabel.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");
                var setlistNameSpan = new Span();
                setlistNameSpan.SetBinding(Span.TextProperty, "SetlistName");
                var setlistDateSpan = new Span();
                // The " ({0:g})" format puts the date after the name in parentheses, with a
                // leading space, using the current culture's short date and short time pattern.
                setlistDateSpan.SetBinding(Span.TextProperty, "SetlistDate", stringFormat: " ({0:g})");
                setlistLabel.FormattedText = new FormattedString { Spans = { setlistNameSpan, setlistDateSpan } };
                setlistLayout.Children.Add(setlistLabel);

                detailsLayout.Children.Add(setlistLayout);
                grid.Children.Add(detailsLayout);

                var statusLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60
                };
                // Places the status area in the Auto column. Its requested width of 60 keeps that
                // column the same size whether the checkmark, the spinner or neither is showing.
                Grid.SetColumn(statusLayout, 1);

                var connectedImage = new CustomSvgImage
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.End,
                    IsVisible = false,
                    Source = (ImageSource)new ImageSourceExtension { Source = "checkmark.svg" }.ProvideValue(null),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 15
                };
                connectedImage.SetDynamicResource(CustomSvgImage.FillColorProperty, "AccentColor");
                // The checkmark starts hidden. This trigger shows it only while ConnectionStatus
                // equals Connected, and when the value changes the trigger's setter is undone and
                // the image is hidden again.
                var connectedTrigger = new DataTrigger(typeof(CustomSvgImage))
                {
                    Binding = new Binding("ConnectionStatus"),
                    Value = PlaybackSyncConnectionState.Connected
                };
                connectedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                connectedImage.Triggers.Add(connectedTrigger);
                statusLayout.Children.Add(connectedImage);

                var connectingIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.Center,
                    IsRunning = true,
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Center
                };
                // The spinner keeps running the whole time, and only its visibility follows the
                // Connecting state. Any state other than Connected or Connecting shows neither
                // indicator.
                var connectingTrigger = new DataTrigger(typeof(ActivityIndicator))
                {
                    Binding = new Binding("ConnectionStatus"),
                    Value = PlaybackSyncConnectionState.Connecting
                };
                connectingTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                connectingIndicator.Triggers.Add(connectingTrigger);
                statusLayout.Children.Add(connectingIndicator);

                grid.Children.Add(statusLayout);

                var separator = new Grid
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.End
                };
                // The separator has no row set, so it shares the content's cell. Spanning both
                // columns and aligning to End with a height of 1 draws it as a line along the
                // bottom edge of the row.
                Grid.SetColumnSpan(separator, 2);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
                grid.Children.Add(separator);

                return grid;
            }
        }
    }
}
