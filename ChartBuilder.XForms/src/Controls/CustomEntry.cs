/*
 * An entry that starts with black text on white and carries three bindable values: whether to show
 * a validation border, the border colour, and a string of accepted characters. None of them has a
 * change callback, and nothing in this class reads them. They only store values and raise
 * notifications.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty ShowValidationBorderProperty =
            BindableProperty.Create(nameof(ShowValidationBorder), typeof(bool), typeof(CustomEntry), null, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Defaults to white.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntry), Color.White, BindingMode.TwoWay, null, null);

        /// <summary>
        /// Defaults to null, and no text filtering based on it happens in this class.
        /// </summary>
        public static readonly BindableProperty AcceptedCharactersProperty =
            BindableProperty.Create(nameof(AcceptedCharacters), typeof(string), typeof(CustomEntry), null, BindingMode.TwoWay, null, null);

        /// <summary>
        /// The colours are set once in the constructor, so any later assignment replaces them.
        /// </summary>
        public CustomEntry()
        {
            BackgroundColor = Color.White;
            TextColor = Color.Black;
        }

        public bool ShowValidationBorder
        {
            get
            {
                return (bool)GetValue(ShowValidationBorderProperty);
            }
            set
            {
                if (ShowValidationBorder == value)
                {
                    return;
                }

                SetValue(ShowValidationBorderProperty, value);
                OnPropertyChanged(nameof(ShowValidationBorder));
            }
        }

        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorProperty);
            }
            set
            {
                if (BorderColor == value)
                {
                    return;
                }

                SetValue(BorderColorProperty, value);
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public string AcceptedCharacters
        {
            get
            {
                return (string)GetValue(AcceptedCharactersProperty);
            }
            set
            {
                if (AcceptedCharacters == value)
                {
                    return;
                }

                SetValue(AcceptedCharactersProperty, value);
                OnPropertyChanged(nameof(AcceptedCharacters));
            }
        }
    }
}
