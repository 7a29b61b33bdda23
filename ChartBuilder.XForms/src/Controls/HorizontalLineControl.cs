/*
 * A horizontal separator line LineLength long and LineThickness high, centred.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class HorizontalLineControl : BoxView
    {
        public static readonly BindableProperty LineThicknessProperty = BindableProperty.Create(nameof(LineThickness), typeof(double), typeof(HorizontalLineControl), 1d, propertyChanged: (b, o, n) => ((HorizontalLineControl)b).HeightRequest = (double)n);
        public static readonly BindableProperty LineLengthProperty = BindableProperty.Create(nameof(LineLength), typeof(double), typeof(HorizontalLineControl), -1d, propertyChanged: (b, o, n) => ((HorizontalLineControl)b).WidthRequest = (double)n);

        public HorizontalLineControl()
        {
            HeightRequest = LineThickness;
            HorizontalOptions = LayoutOptions.Center;
            SetDynamicResource(ColorProperty, "SeparatorColor");
        }

        public double LineThickness
        {
            get => (double)GetValue(LineThicknessProperty);
            set => SetValue(LineThicknessProperty, value);
        }

        public double LineLength
        {
            get => (double)GetValue(LineLengthProperty);
            set => SetValue(LineLengthProperty, value);
        }
    }
}
