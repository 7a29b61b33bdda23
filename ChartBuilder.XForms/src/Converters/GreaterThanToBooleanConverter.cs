/*
 * Compares a bound int with the integer in the parameter, so 5 with "3" gives true; a value that
 * is not an int, or a missing parameter, gives true, and a non-numeric parameter throws during
 * parsing.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class GreaterThanToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int comparisonValue && parameter != null)
            {
                var val = int.Parse(parameter.ToString());

                return comparisonValue > val;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
