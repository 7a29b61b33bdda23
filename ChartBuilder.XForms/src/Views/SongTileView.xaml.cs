/*
 * Code-behind for the song tile, whose XAML layout is compiled at build time.
 */
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SongTileView : SongView
  {
    public SongTileView()
    {
      // Builds the XAML layout and bindings.
      InitializeComponent();
    }
  }
}
