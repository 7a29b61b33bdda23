/*
 * Turns a fraction from 0 to 1 into a proportional star size for a grid row or column.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class PercentageToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var gridLength = GridLength.Star;

            if (value is double percentage)
            {
                // Any parameter switches to the complement, so 0.3 becomes 0.7*; results are kept
                // between 0 and 1, and a value that is not a double gives 1*.
                if (parameter != null)
                    percentage = 1 - percentage;

                percentage = MathExtensions.Clamp(percentage, 0d, 1d);

                gridLength = new GridLength(percentage, GridUnitType.Star);
            }

            return gridLength;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
