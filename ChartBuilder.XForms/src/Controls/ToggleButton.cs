/*
 * A settings button (key, capo fret, language) that shows whether its option is the selected
 * one, through the ButtonSelectedState and ButtonNotSelectedState styles.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class ToggleButton : Button
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ToggleButton), false, propertyChanged: OnIsSelectedChanged);

        public ToggleButton()
        {
            UpdateStyle();
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private void UpdateStyle() => SetDynamicResource(StyleProperty, IsSelected ? "ButtonSelectedState" : "ButtonNotSelectedState");

        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue) => ((ToggleButton)bindable).UpdateStyle();
    }
}
