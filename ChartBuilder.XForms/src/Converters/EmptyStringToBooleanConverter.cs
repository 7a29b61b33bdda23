/*
 * Reports whether a bound string is empty or only whitespace, or, when any parameter is given,
 * whether it has visible content.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class EmptyStringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string val)
            {
                // if parameter is present, then the method will return whether
                // the value is specifically NOT empty.
                var res = string.IsNullOrWhiteSpace(val);
                if (parameter != null)
                {
                    res = !res;
                }
                return res;
            }

            // A value that is not a string, including null, gives false in both modes, so a null
            // string is not reported as empty.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
