/*
 * Shows a text in upper case, by the rules of the converter's culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class StringToUpperStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.ToUpper(culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
