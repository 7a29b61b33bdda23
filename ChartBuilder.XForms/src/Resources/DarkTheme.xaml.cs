/*
 * Code-behind whose constructor loads the paired XAML's merged palette and keyed colours into this
 * resource dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Resources
{
	public partial class DarkTheme : ResourceDictionary
	{
		public DarkTheme()
		{
			// Without this call, none of the markup's colour keys are present.
			InitializeComponent();
		}
	}
}
