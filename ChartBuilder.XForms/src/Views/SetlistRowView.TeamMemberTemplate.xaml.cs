/*
 * Builds, in code, a team-member avatar cell for SetlistRowView: a grid that stacks a themed
 * circular frame under a circular cached image bound to ImageURL.
 */
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Controls;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class SetlistRowView : TapCommandContentView
    {
        public static BindableProperty MenuCommandProperty = BindableProperty.Create(nameof(MenuCommand), typeof(ICommand), typeof(SetlistRowView));
        public static BindableProperty IsMenuVisibleProperty = BindableProperty.Create(nameof(IsMenuVisible), typeof(bool), typeof(SetlistRowView));

        private static object LoadTeamMemberTemplate()
        {
            var grid = new Grid
            {
                Margin = new Thickness(-16, 0, 0, 0)
            };

            var frame = new Frame
            {
                Padding = new Thickness(0)
            };
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TouchItemBackgroundColor");
            // A radius of 16 is half the 32-unit width and height, so the frame renders as a
            // circle.
            frame.CornerRadius = 16f;
            frame.HasShadow = false;
            frame.HeightRequest = 32;
            frame.VerticalOptions = LayoutOptions.Center;
            frame.WidthRequest = 32;
            grid.Children.Add(frame);

            var image = new CustomCachedImage();
            image.SetValue(CustomCachedImage.CropToCircleProperty, true);
            // At 28 units the image sits inside the 32-unit frame, leaving a 2-unit ring of the
            // background colour.
            image.HeightRequest = 28;
            image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(SetlistTeamMember.ImageURL)));
            image.VerticalOptions = LayoutOptions.Center;
            image.WidthRequest = 28;
            // Neither child is given a row or column, so both share the grid's single cell and the
            // image, added second, draws over the frame.
            grid.Children.Add(image);

            return grid;
        }
    }
}
