/*
 * Builds the album row view by loading its compiled XAML layout.
 */
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbumRowView : TapCommandContentView
    {
        public AlbumRowView()
        {
            // Creates the controls and bindings declared in the XAML.
            InitializeComponent();
        }
    }
}
