/*
 * Code-behind for a notification banner control that exposes bindable properties for a leading
 * icon, a tap icon and its size, info text, command text with an optional underline, and a
 * dismissable flag. Each CLR setter returns early on an equal value, writes through SetValue, then
 * raises change notifications. The icon setters also notify the computed IsIconVisible and
 * IsTapIconVisible so bindings on them refresh. Event handlers hide the banner on dismiss and keep
 * the leading column as wide as the dismiss button.
 */
using System;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class NotificationBannerView
    {
        public static BindableProperty IconImageSourceProperty = BindableProperty.Create(
            nameof(IconImageSource),
            typeof(ImageSource),
            typeof(NotificationBannerView),
            default(ImageSource),
            BindingMode.OneWay);

        public static BindableProperty TapIconImageSourceProperty = BindableProperty.Create(
            nameof(TapIconImageSource),
            typeof(ImageSource),
            typeof(NotificationBannerView),
            default(ImageSource),
            BindingMode.OneWay);

        /// <summary>
        /// Defaults to 8.0 units rather than zero, so a tap icon has a visible size even when no
        /// size is bound.
        /// </summary>
        public static BindableProperty TapIconImageSizeProperty = BindableProperty.Create(
            nameof(TapIconImageSize),
            typeof(double),
            typeof(NotificationBannerView),
            8.0,
            BindingMode.OneWay);

        public static BindableProperty InfoTextProperty = BindableProperty.Create(
            nameof(InfoText),
            typeof(string),
            typeof(NotificationBannerView),
            default(string),
            BindingMode.OneWay);

        public static BindableProperty CommandTextProperty = BindableProperty.Create(
            nameof(CommandText),
            typeof(string),
            typeof(NotificationBannerView),
            default(string),
            BindingMode.OneWay);

        /// <summary>
        /// The change callback restyles the command text element directly whenever this value
        /// changes, including changes made through SetValue or a binding.
        /// </summary>
        public static BindableProperty IsCommandTextUnderlineProperty = BindableProperty.Create(
            nameof(IsCommandTextUnderline),
            typeof(bool),
            typeof(NotificationBannerView),
            default(bool),
            BindingMode.OneWay,
            propertyChanged: OnIsCommandTextUnderlineChanged);

        /// <summary>
        /// Defaults to true, so banners can be dismissed unless a caller turns it off.
        /// </summary>
        public static BindableProperty IsDismissableProperty = BindableProperty.Create(
            nameof(IsDismissable),
            typeof(bool),
            typeof(NotificationBannerView),
            true,
            BindingMode.OneWay);

        public NotificationBannerView()
        {
            // Creates the named elements that the change callback and event handlers use, so it
            // must run before any of them fire.
            InitializeComponent();
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set
            {
                // Static object.Equals treats two nulls as equal and avoids calling Equals on a
                // null current value.
                if (Equals(IconImageSource, value))
                    return;

                SetValue(IconImageSourceProperty, value);

                // Both visibility properties are derived from icon sources, so they are raised
                // here by hand; values applied through SetValue directly skip this setter and
                // these notifications.
                OnPropertyChanged(nameof(IsIconVisible));
                OnPropertyChanged(nameof(IsTapIconVisible));
                OnPropertyChanged(nameof(IconImageSource));
            }
        }

        public ImageSource TapIconImageSource
        {
            get => (ImageSource)GetValue(TapIconImageSourceProperty);
            set
            {
                if (Equals(TapIconImageSource, value))
                    return;

                SetValue(TapIconImageSourceProperty, value);

                OnPropertyChanged(nameof(IsTapIconVisible));
                OnPropertyChanged(nameof(TapIconImageSource));
            }
        }

        public double TapIconImageSize
        {
            get => (double)GetValue(TapIconImageSizeProperty);
            set
            {
                // Exact double comparison, so only an identical size is skipped; 8.0 against
                // 8.0000001 still writes.
                if (TapIconImageSize == value)
                    return;

                SetValue(TapIconImageSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public string InfoText
        {
            get => (string)GetValue(InfoTextProperty);
            set
            {
                // Ordinal comparison is case- and culture-sensitive, and null equals null, so
                // assigning null twice raises nothing.
                if (string.Equals(InfoText, value, StringComparison.Ordinal))
                    return;

                SetValue(InfoTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string CommandText
        {
            get => (string)GetValue(CommandTextProperty);
            set
            {
                if (string.Equals(CommandText, value, StringComparison.Ordinal))
                    return;

                SetValue(CommandTextProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsCommandTextUnderline
        {
            get => (bool)GetValue(IsCommandTextUnderlineProperty);
            set
            {
                if (IsCommandTextUnderline == value)
                    return;

                SetValue(IsCommandTextUnderlineProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsDismissable
        {
            get => (bool)GetValue(IsDismissableProperty);
            set
            {
                if (IsDismissable == value)
                    return;

                SetValue(IsDismissableProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True whenever any image source is set, even one that fails to load.
        /// </summary>
        public bool IsIconVisible => IconImageSource != null;

        public bool IsTapIconVisible => TapIconImageSource != null;

        private static void OnIsCommandTextUnderlineChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Pattern checks ignore calls for other bindable types or non-bool values.
            if (bindable is NotificationBannerView instance && newValue is bool value)
            {
                instance._commandText.TextDecorations = value ? TextDecorations.Underline : TextDecorations.None;
                // Underlined text is drawn smaller: true gives size 14, false gives 16.
                instance._commandText.FontSize = value ? 14 : 16;
            }
        }

        /// <summary>
        /// Hides the whole banner; showing it again needs IsVisible set back to true.
        /// </summary>
        private void OnDismissTapped(object sender, System.EventArgs e) => IsVisible = false;

        /// <summary>
        /// Width is negative before layout, so Max clamps it: a width of -1 gives a 0 column, a
        /// width of 40 gives 40.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e) => _leadingColumn.Width = Math.Max(_dismissButton.Width, 0.0);
    }
}
