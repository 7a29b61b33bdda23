/*
 * A search bar with one bindable icon colour and no other added behaviour.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomSearchBar : SearchBar
    {
        /// <summary>
        /// Defaults to default(Color) and has no change callback, so setting it only stores the
        /// value and notifies.
        /// </summary>
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(CustomSearchBar), default(Color), BindingMode.TwoWay, null, null);

        public CustomSearchBar()
        {

        }

        public Color IconColor
        {
            get
            {
                return (Color)GetValue(IconColorProperty);
            }
            set
            {
                if (IconColor == value)
                {
                    return;
                }

                SetValue(IconColorProperty, value);
                OnPropertyChanged(nameof(IconColor));
            }
        }
    }
}
