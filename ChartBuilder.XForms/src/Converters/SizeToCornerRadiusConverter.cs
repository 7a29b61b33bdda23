/*
 * Halves a size to get a corner radius that turns a square view into a circle, so 48 gives 24;
 * input that is not a double, or is negative, gives 0 as a boxed int.
 */
using Xamarin.Forms;
using System;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Converters
{
    public class SizeToCornerRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double size && size >= 0)
            {
                var radius = size / 2;
                return radius;
            }

            return 0; // corner radius cannot be negative
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
