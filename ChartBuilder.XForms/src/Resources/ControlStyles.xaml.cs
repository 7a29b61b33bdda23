/*
 * Builds the shared style dictionary by loading its XAML markup when constructed.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Resources
{
	public partial class ControlStyles : ResourceDictionary
	{
		public ControlStyles()
		{
			InitializeComponent();
		}
	}
}
