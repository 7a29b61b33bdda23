/*
 * Builds, for each font-size item, a toggle button that shows the item at its size and sends it to
 * a command held by the _fontsList element's binding context.
 */
using Xamarin.Forms;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Controls;

namespace ChartBuilder.XForms.Views
{
	public partial class ChartPreferencesView : ContentView
	{
		public ChartPreferencesView ()
		{
			InitializeComponent ();
		}

		private DataTemplate CreateFontSizeTemplate ()
		{
			return new DataTemplate (() =>
			{
				var button = new ToggleButton ();
				// The item is each button's own context, so the command path starts from
				// _fontsList instead.
				button.SetBinding (ToggleButton.CommandProperty, new Binding ("BindingContext.UpdateFontSizeCommand", source: _fontsList));
				// "." passes the bound item itself.
				button.SetBinding (ToggleButton.CommandParameterProperty, new Binding ("."));
				button.SetBinding (ToggleButton.FontSizeProperty, new Binding (nameof (ChartFontViewModel.FontSize)));
				button.SetBinding (ToggleButton.IsSelectedProperty, new Binding (nameof (ChartFontViewModel.IsSelected)));
				button.SetValue (ToggleButton.TextProperty, "A");
				button.SetDynamicResource (ToggleButton.TextColorProperty, "LabelTextColor");
				return button;
			});
		}
	}
}
