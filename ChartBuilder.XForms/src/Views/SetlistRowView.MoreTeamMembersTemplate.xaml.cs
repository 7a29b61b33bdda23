/*
 * Builds, in code, the view for one team member badge: the bound name centred in a small round
 * accent-coloured frame, nested in a larger round frame, wrapped in a grid. Colours come from
 * dynamic resources, so a change to those resources updates existing badges.
 */
using ChartBuilder.Core.Domain;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views {
    public partial class SetlistRowView : TapCommandContentView {

        private sealed partial class TeamMemberTemplate {

            /// <summary>
            /// Each call builds a new set of controls, so no controls are shared between items.
            /// </summary>
            internal object LoadDataTemplate() {
                var nameLabel = new Label() {
                    FontFamily = "BoldFont",
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path resolves against the badge's binding context, so the text appears only
                // when that context has a Name property.
                nameLabel.SetBinding(Label.TextProperty, nameof(SetlistTeamMember.Name));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "AccentColor");

                // A corner radius of 17 is half the 34-unit size, which makes the frame a circle.
                var frame = new Frame() {
                    Padding = new Thickness(0),
                    CornerRadius = 17f,
                    HasShadow = false,
                    HeightRequest = 34,
                    WidthRequest = 34,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = nameLabel
                };
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentLightColor");
                frame.SetDynamicResource(Frame.BorderColorProperty, "AccentLightColor");

                // Radius 20 is half of 40, so this is also a circle, leaving a 3-unit ring ((40 −
                // 34) / 2) around the inner circle. The −16 left margin shifts the badge 16 units
                // left, so it can overlap whatever sits before it.
                var container = new Frame() {
                    Margin = new Thickness(-16, 7, 0, 7),
                    Padding = new Thickness(0),
                    CornerRadius = 20f,
                    HasShadow = false,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    Content = frame
                };
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "TouchItemBackgroundColor");

                var grid = new Grid();
                grid.Children.Add(container);
                return grid;
            }
        }
    }
}
