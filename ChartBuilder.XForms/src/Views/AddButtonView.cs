/*
 * Reuses the remove-button view, recolors it from the application's resources and adds a centered
 * white vertical stroke.
 */
using ChartBuilder.XForms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace ChartBuilder.XForms.Views
{
    public class AddButtonView : RemoveButtonView
    {
        public AddButtonView()
        {
            Color = (Color)(ColorReference)Application.Current.Resources["AddButtonBackground"];

            // Coordinates are computed once from the size requests as they stand after the base
            // constructor, so later size changes do not move the stroke.
            Children.Add(new Line()
            {
                Stroke = Color.White,
                StrokeLineCap = PenLineCap.Round,
                StrokeThickness = 2,
                X1 = WidthRequest / 2,
                X2 = WidthRequest / 2,
                Y1 = 8,
                Y2 = HeightRequest - 8
            });
        }
    }
}
