/*
 * Code-behind for a square artwork view. Its XAML binds to this view by reference. Size sets both
 * dimensions of each frame's content, CornerRadius rounds the clipping frames, and AlbumSpacing
 * separates the tiles of the two-by-two grid.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbumArtCollageView : ContentView
    {
        public AlbumArtCollageView()
        {
            // Filled before InitializeComponent, so the map already holds its one entry when the
            // XAML children are built.
            EmptySetlistColorMap = new Dictionary<string, string>()
            {
                {"090316","A2A0A7"}
            };

            InitializeComponent();
        }

        public Dictionary<string, string> EmptySetlistColorMap { get; }

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(AlbumArtCollageView), 50.0);

        public double Size
        {
            get => (double) GetValue(SizeProperty);
            set
            {
                // Bindings that target SizeProperty call SetValue directly, so this check and the
                // extra notification only run when code assigns the property.
                if (Size == value)
                    return;
                SetValue(SizeProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(AlbumArtCollageView), 4.0f);

        public float CornerRadius
        {
            get => (float) GetValue(CornerRadiusProperty);
            set
            {
                if (CornerRadius == value)
                    return;
                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty AlbumSpacingProperty =
            BindableProperty.Create(nameof(AlbumSpacing), typeof(double), typeof(AlbumArtCollageView), 2.0);

        /// <summary>
        /// Both grid rows and both columns are 5*, so the spacing is taken out once per axis: Size
        /// 50 with spacing 2 gives 24-unit tiles.
        /// </summary>
        public double AlbumSpacing
        {
            get => (double) GetValue(AlbumSpacingProperty);
            set
            {
                if (AlbumSpacing == value)
                    return;
                SetValue(AlbumSpacingProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
