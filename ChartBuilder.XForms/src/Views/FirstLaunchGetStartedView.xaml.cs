/*
 * Code-behind loading the XAML layout, whose commands bind to the view's BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstLaunchGetStartedView : ContentView
	{
		public FirstLaunchGetStartedView()
		{
			// Without this call the view shows nothing.
			InitializeComponent();
		}
	}
}
