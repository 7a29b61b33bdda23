/*
 * Code-behind for a compiled-XAML view deriving from TapCommandContentView, adding no logic
 * itself.
 */
using ChartBuilder.Core.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ArtistTileView : TapCommandContentView
    {
        public ArtistTileView()
        {
			// Builds the elements declared in the XAML; without it the view stays empty.
			InitializeComponent();
        }
    }
}
