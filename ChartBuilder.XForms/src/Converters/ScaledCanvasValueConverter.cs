/*
 * Enlarges float canvas measurements by 20% when the chart layout is Chord on a device that is not
 * a tablet, so 10 becomes 12; in every other case the factor is 1.
 */
using System;
using ChartBuilder.Core.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class ScaledCanvasValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            float factor = 1.0f;
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Chord &&
                Device.Idiom != TargetIdiom.Tablet)
            {
                factor = 1.2f;
            }

            // Values that are not floats are returned unchanged; the layout is read from FormsApp
            // on every call.
            if(value is float val)
            {
                return val * factor;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
