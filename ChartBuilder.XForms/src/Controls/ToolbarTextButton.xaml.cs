/*
 * A toolbar button built on TapCommandContentView that exposes its text, font size and a size
 * choice as bindable properties. Each setter skips values equal to the current one before storing
 * and notifying. Changing Size sets the control's WidthRequest through a static property-changed
 * callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChartBuilder.XForms.Views;

namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolbarTextButton : TapCommandContentView
    {
        public ToolbarTextButton()
        {
            InitializeComponent();
        }

        #region BindableProperty

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarTextButton));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(int), typeof(ToolbarTextButton));

        /// <summary>
        /// The default is Large, but the callback runs only when the value changes, so the default
        /// alone does not set WidthRequest.
        /// </summary>
        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(ButtonSize), typeof(ToolbarTextButton), ButtonSize.Large,
                propertyChanged: OnSizeChanged);

        #endregion BindableProperty

        #region Property

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // Ordinal comparison means text that differs only in letter case still counts as a
                // change and is stored.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public int FontSize
        {
            get => (int)GetValue(FontSizeProperty);
            set
            {
                if (FontSize == value)
                    return;
                SetValue(FontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public ButtonSize Size
        {
            get => (ButtonSize)GetValue(SizeProperty);
            set
            {
                if (Size == value)
                    return;
                SetValue(SizeProperty, value);
                OnPropertyChanged();
            }
        }

        private static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var toolbarTextButton = (ToolbarTextButton)bindable;
            // Large gives a width request of 50; any other ButtonSize value gives 32.
            toolbarTextButton.WidthRequest = (ButtonSize)newValue == ButtonSize.Large ? 50 : 32;
        }

        #endregion Property
    }
}
