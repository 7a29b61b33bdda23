/*
 * Formats a decimal tempo with the ToBpmString extension for display; any other value gives null,
 * including null itself and other numeric types such as int or double.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Utility;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class BpmDecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is decimal dec)
            {
                return dec.ToBpmString();
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
