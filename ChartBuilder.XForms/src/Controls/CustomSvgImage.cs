/*
 * Extends FFImageLoading's CachedImage with a bindable FillColor. The feature view's default
 * layout sets it from the LabelText3Color dynamic resource, next to a bound image source.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomSvgImage : CachedImage
    {
        #region Properties
        public static readonly BindableProperty FillColorProperty =
              BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CustomSvgImage), default(Color));
        public Color FillColor
        {
            get
            {
                return (Color)GetValue(FillColorProperty);
            }
            set
            {
                SetValue(FillColorProperty, value);
            }
        }
        #endregion
    }
}
