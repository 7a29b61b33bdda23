/*
 * Extends the Xamarin.Forms Button with two bindable properties, a disabled text color and a
 * shadow flag, whose setters skip unchanged values. After layout it widens itself to
 * MinimumWidthRequest when no explicit width is set.
 */
using Sharpnado.Shadows;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class StandardizedButton : Button
    {

        public static readonly BindableProperty DisabledTextColorProperty = 
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(StandardizedButton));

        public Color DisabledTextColor
        {
            set 
            { 
                // Equal values return early, so neither SetValue nor the extra change notification
                // runs.
                if (DisabledTextColor == value)
                    return;
                SetValue(DisabledTextColorProperty, value);
                OnPropertyChanged();
            }
            get => (Color)GetValue(DisabledTextColorProperty);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // An unset WidthRequest is -1. With a minimum of 80, an allocated width of 60 and a
            // request of -1, WidthRequest becomes 80. It is then no longer negative, so this fires
            // at most once.
            if (width < MinimumWidthRequest && WidthRequest < 0)
            {
                WidthRequest = this.MinimumWidthRequest;
            }
        }

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(StandardizedButton));

        public bool HasShadow
        {
            set 
            { 
                if (HasShadow == value)
                    return;
                SetValue(HasShadowProperty, value);
                OnPropertyChanged();
            }
            get => (bool)GetValue(HasShadowProperty);
        }
    }
}
