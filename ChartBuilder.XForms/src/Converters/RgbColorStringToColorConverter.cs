/*
 * Turns a colour string into a Forms Color by normalising it with the ToHexString extension and
 * passing the result to Color.FromHex; any value that is not a string, including null, gives null.
 */
using System;
using Xamarin.Forms;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Converters
{
    public class RgbColorStringToColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string valueString)
            {
                string finalHex = valueString.ToHexString();
                return Color.FromHex(finalHex);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
