/*
 * Builds a 48-wide toggle button for one fret item, showing its Value and IsSelected state, whose
 * taps run the select-fret command from the fret list's binding context.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChartSettingsView : ContentView
	{
		private object CreateFretButton()
		{
			var fretButton = new ToggleButton
			{
				WidthRequest = 48d
			};
			// The command is read through _fretList because the button's own binding context is
			// the fret item, which the next binding passes as the command parameter.
			fretButton.SetBinding(ToggleButton.CommandProperty, new Binding("BindingContext.SelectFretCommand", source: _fretList));
			fretButton.SetBinding(ToggleButton.CommandParameterProperty, new Binding("."));
			fretButton.SetBinding(ToggleButton.IsSelectedProperty, new Binding("IsSelected"));
			fretButton.SetBinding(ToggleButton.TextProperty, new Binding("Value"));
			return fretButton;
		}
	}
}
