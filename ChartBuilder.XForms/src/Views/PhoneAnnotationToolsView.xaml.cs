/*
 * Code-behind for a XAML-defined BottomSheet subclass that only loads its compiled markup.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhoneAnnotationToolsView : BottomSheet
	{
		/// <summary>
		/// InitializeComponent builds the XAML-declared children, so named elements stay null until
		/// it runs.
		/// </summary>
		public PhoneAnnotationToolsView() => InitializeComponent();
	}
}
