/*
 * Builds, in code, the item templates for the fret and language lists of the settings view,
 * binding each control to one item's view model. Colours come from FindColor, which checks this
 * view's resources before the application's.
 */
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Controls;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartSettingsView
    {
        private DataTemplate CreateFretKeyTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontFamily = "SemiBoldFont",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = FindColor("MediumGray"),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 48d
                };
                // The key is wrapped in parentheses, so a key of "3" shows as "(3)".
                label.SetBinding(Label.TextProperty,
                    new Binding(nameof(FretViewModel.Key), stringFormat: "({0})"));
                return label;
            });
        }

        private DataTemplate CreateLanguageTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new ToggleButton();
                // The command is read from the list's binding context rather than the item, so
                // every button runs the same SelectLanguageCommand.
                button.SetBinding(ToggleButton.CommandProperty,
                    new Binding("BindingContext.SelectLanguageCommand", source: _languagesList));
                // The item's own view model is the parameter, telling the command which language
                // was tapped.
                button.SetBinding(ToggleButton.CommandParameterProperty, new Binding("."));
                // A relative basis of 0.5 gives each button half the line's width.
                FlexLayout.SetBasis(button, new FlexBasis(0.5f, true));
                button.SetBinding(ToggleButton.IsSelectedProperty,
                    new Binding(nameof(LanguageViewModel.IsSelected)));
                button.SetBinding(ToggleButton.TextProperty,
                    new Binding(nameof(LanguageViewModel.DisplayName)));
                return button;
            });
        }

        private Color FindColor(string key)
        {
            // A local entry wins over an application entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
