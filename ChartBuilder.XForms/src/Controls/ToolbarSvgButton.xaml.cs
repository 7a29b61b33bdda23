/*
 * Gives a XAML-defined toolbar button three bindable properties: an image source, an image size
 * and a color, all two-way. Each wrapper property reads from the BindableObject store, ignores
 * equal values, stores new ones with SetValue and then raises OnPropertyChanged under its own
 * name.
 */
namespace ChartBuilder.XForms.Controls
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    public partial class ToolbarSvgButton
    {
        public static BindableProperty SourceProperty = BindableProperty.Create(
              "Source",
              typeof(ImageSource),
              typeof(ToolbarSvgButton),
              null,
              BindingMode.TwoWay);


        /// <summary>
        /// Falls back to 20 when nothing sets or binds the size.
        /// </summary>
        public static BindableProperty ImageSizeProperty = BindableProperty.Create(
            "ImageSize",
            typeof(int),
            typeof(ToolbarSvgButton),
            20, BindingMode.TwoWay);

        public ToolbarSvgButton()
        {
            // Loads the XAML half of this partial class.
            InitializeComponent();
        }
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set
            {
                // Bindings and styles call SetValue directly, so this guard and the extra
                // notification only run for assignments made through this property.
                if (Equals(Source, value))
                    return;
                SetValue(SourceProperty, value);

                OnPropertyChanged();
            }
        }
        public int ImageSize
        {
            get => (int)GetValue(ImageSizeProperty);
            set
            {
                if (ImageSize == value)
                    return;
                SetValue(ImageSizeProperty, value);

                OnPropertyChanged();
            }
        }

        public static BindableProperty ColorProperty = BindableProperty.Create(
           "Color",
           typeof(Color),
           typeof(ToolbarSvgButton),
           null,
           BindingMode.TwoWay);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set
            {
                // Colors compare by value, so assigning an equal color does nothing.
                if (Color == value)
                    return;
                SetValue(ColorProperty, value);

                OnPropertyChanged();
            }
        }
    }
}
