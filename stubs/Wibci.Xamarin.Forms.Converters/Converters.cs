// Stand-in for the Wibci.Xamarin.Forms.Converters package: the two converters the app's XAML uses.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Wibci.Xamarin.Forms.Converters
{
    /// <summary>
    /// true becomes false and false becomes true, both ways.
    /// </summary>
    public class BooleanToInvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }

    /// <summary>
    /// Whether the value is null; any parameter (the app passes "switch" or "Invert") turns the answer round.
    /// </summary>
    public class NullValueToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isNull = value == null;
            return parameter == null ? isNull : !isNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
