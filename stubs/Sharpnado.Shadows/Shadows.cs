// Stand-in for Sharpnado.Shadows: Shadows is a ContentView carrying its shades (resolved against its resources); drawing them is the platform renderer's work.
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Shades")]

namespace Sharpnado.Shades
{
    public static class Initializer
    {
        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            if (loggerEnable)
                Trace.WriteLine("Sharpnado.Shadows: initialized");
        }
    }

    public class Shadows : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Shadows), 0);

        public static readonly BindableProperty ShadesProperty =
            BindableProperty.Create(nameof(Shades), typeof(IEnumerable<Shade>), typeof(Shadows),
                propertyChanged: (b, o, n) => ((Shadows)b).OnShadesChanged((IEnumerable<Shade>)n));

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public IEnumerable<Shade> Shades
        {
            get => (IEnumerable<Shade>)GetValue(ShadesProperty);
            set => SetValue(ShadesProperty, value);
        }

        // Each shade's DynamicResource colour is looked up through this view.
        void OnShadesChanged(IEnumerable<Shade> shades)
        {
            if (shades == null)
                return;
            foreach (var shade in shades)
                shade.Parent = this;
        }
    }

    public class Shade : Element
    {
        public static readonly BindableProperty BlurRadiusProperty =
            BindableProperty.Create(nameof(BlurRadius), typeof(double), typeof(Shade), 0d);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Shade), Color.Black);

        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(Point), typeof(Shade), default(Point));

        public static readonly BindableProperty OpacityProperty =
            BindableProperty.Create(nameof(Opacity), typeof(double), typeof(Shade), 0.24);

        public double BlurRadius
        {
            get => (double)GetValue(BlurRadiusProperty);
            set => SetValue(BlurRadiusProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Point Offset
        {
            get => (Point)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }
    }

    /// <summary>
    /// The shades listed in XAML.
    /// </summary>
    public class ImmutableShades : List<Shade>
    {
    }
}

namespace Sharpnado.Shadows
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}
