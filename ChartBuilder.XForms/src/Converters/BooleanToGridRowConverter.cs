/*
 * Converts a bool into a grid row or column size: true takes the size from the parameter, and
 * false gives zero, which collapses the row.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class BooleanToGridRowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolean)
            {
                if (boolean)
                {
                    // The parameter may be "auto", "*" or a whole number, so "40" gives an
                    // absolute length of 40; any other parameter, a null parameter, or a value
                    // that is not a bool falls through to zero.
                    if (parameter is string gridUnitString)
                    {
                        if (gridUnitString.ToLower() == "auto")
                            return GridLength.Auto;

                        if (gridUnitString.ToLower() == "*")
                            return GridLength.Star;

                        if (int.TryParse(gridUnitString, out var val))
                            return new GridLength(val);
                    }
                }
                else
                {
                    return new GridLength(0);
                }
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
