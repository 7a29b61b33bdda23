/*
 * Code-behind for a XAML tile view based on TapCommandContentView, with its markup compiled at
 * build time.
 */
using ChartBuilder.Core.Domain;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbumTileView : TapCommandContentView
    {
        public AlbumTileView()
        {
            // Builds the child elements declared in the XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
