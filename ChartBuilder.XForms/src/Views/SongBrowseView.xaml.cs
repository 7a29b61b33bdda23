/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
#pragma warning disable CS0108
#pragma warning disable CS0114
#pragma warning disable CS1591
#pragma warning disable CS1573

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SongBrowseView : ContentView
	{
		public SongBrowseView ()
		{
			// Builds the elements declared in the XAML; named elements are unset before this call.
			InitializeComponent ();
		}
	}
}
