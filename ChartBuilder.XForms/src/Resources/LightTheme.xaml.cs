/*
 * Backs the light theme dictionary; constructing it loads the palette and colour-role entries.
 */
namespace ChartBuilder.XForms.Resources
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary {
		
		public LightTheme() {
			// Without this call the dictionary stays empty of its colour entries.
			this.InitializeComponent();
		}
	}
}
