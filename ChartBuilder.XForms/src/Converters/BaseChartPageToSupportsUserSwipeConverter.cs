/*
 * Reads SupportsUserSwipe from a bound BaseChartPage; any other value, including null, gives true,
 * so swiping stays enabled by default.
 */
using System;
using System.Globalization;
using ChartBuilder.XForms.Utility;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class BaseChartPageToSupportsUserSwipeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BaseChartPage bcp)
                return bcp.SupportsUserSwipe;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
