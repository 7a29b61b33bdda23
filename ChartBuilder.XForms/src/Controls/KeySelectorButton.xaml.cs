/*
 * A tappable view that shows a musical key and a capo label, both exposed as two-way bindable
 * strings. When the key text changes, it announces a change to the derived font size and
 * recomputes the horizontal padding of its button container.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeySelectorButton : ChartBuilder.XForms.Views.TapCommandContentView 
    {
        public KeySelectorButton()
        {
            InitializeComponent();
        }

        public string KeyText
        {
            get
            {
                return (string)GetValue(KeyTextProperty);
            }

            set
            {
                if (string.Equals(KeyText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(KeyTextProperty, value);
                // KeyFontSize is computed from KeyText, so its change is raised here too; the
                // early return above skips both notifications when the text is ordinally equal.
                OnPropertyChanged("KeyFontSize");
                OnPropertyChanged("KeyText");
            }
        }

        public static readonly BindableProperty KeyTextProperty = BindableProperty.Create(
            "KeyText", 
            typeof(string),
            typeof(KeySelectorButton),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnKeyTextChanged);

        public string CapoText
        {
            get
            {
                return (string)GetValue(CapoTextProperty);
            }

            set
            {
                if (string.Equals(CapoText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(CapoTextProperty, value);
                OnPropertyChanged("CapoText");
            }
        }

        public static readonly BindableProperty CapoTextProperty = BindableProperty.Create(
            "CapoText",
            typeof(string),
            typeof(KeySelectorButton),
            defaultBindingMode: BindingMode.TwoWay);

        public double KeyFontSize
        {
            get
            {
                // A null KeyText makes the lifted comparison false and gives 10; "C#" gives 14,
                // "Bbm" gives 10.
                return KeyText?.Length <= 2
                    ? 14
                    : 10;
            }
        }

        private static void OnKeyTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var keySelector = bindable as KeySelectorButton;

            keySelector.OnPropertyChanged("KeyFontSize");

            var padding = new Thickness();

            if (!string.IsNullOrWhiteSpace(keySelector.KeyText))
            {
                // "C" with no capo gets 12 on each side, "C" with capo "2" gets 8, and blank or
                // whitespace key text leaves zero padding.
                padding = keySelector.KeyText.Length == 1
                    && string.IsNullOrEmpty(keySelector.CapoText)
                    ? new Thickness(12, 0, 12, 0)
                    : new Thickness(8, 0, 8, 0);
            }

            keySelector._buttonContainer.Padding = padding;
        }

    }
}
