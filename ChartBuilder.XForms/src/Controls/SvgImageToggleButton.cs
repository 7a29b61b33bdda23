/*
 * A button showing an SVG of the app's resources (e.g. flat.svg), white on the accent colour while
 * selected. A tap runs TapCommand; disabled, it is dimmed and takes no taps.
 */
using System.Windows.Input;
using ChartBuilder.Core.Resources;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class SvgImageToggleButton : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(string), typeof(SvgImageToggleButton), propertyChanged: OnImageSourceChanged);
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create(nameof(ImageSize), typeof(double), typeof(SvgImageToggleButton), 24d);
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SvgImageToggleButton), false, propertyChanged: OnIsSelectedChanged);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SvgImageToggleButton));

        private readonly Frame _frame;
        private readonly CustomSvgImage _image;

        public SvgImageToggleButton()
        {
            _image = new CustomSvgImage { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            _image.SetBinding(WidthRequestProperty, new Binding(nameof(ImageSize), source: this));
            _image.SetBinding(HeightRequestProperty, new Binding(nameof(ImageSize), source: this));
            _frame = new Frame { HasShadow = false, CornerRadius = 5, Padding = 0, Content = _image };
            Content = _frame;

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
            GestureRecognizers.Add(tap);
            UpdateState();
        }

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                Opacity = IsEnabled ? 1 : 0.4;
        }

        private void UpdateState()
        {
            _frame.SetDynamicResource(BackgroundColorProperty, IsSelected ? "AccentColor" : "DropdownButtonColor");
            _image.SetDynamicResource(CustomSvgImage.FillColorProperty, IsSelected ? "White" : "LabelText2Color");
        }

        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue) => ((SvgImageToggleButton)bindable).UpdateState();

        private static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((SvgImageToggleButton)bindable)._image.Source = newValue is string name
                ? SvgImageSource.FromResource($"ChartBuilder.Core.Resources.{name}", typeof(AppResources).Assembly)
                : null;
    }
}
