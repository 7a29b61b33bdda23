/*
 * Pairs with the XAML layout, whose constructor builds the row's bound children from that compiled
 * markup.
 */
using ChartBuilder.XForms.Views;


using FFImageLoading.Svg.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtistRowView : TapCommandContentView
    {
        public ArtistRowView()
        {
            // Creates every XAML-declared child; none exist before this call.
            InitializeComponent();
        }
    }
}
