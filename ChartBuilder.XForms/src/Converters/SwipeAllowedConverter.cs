/*
 * Decides whether the chart carousel may be swiped towards a neighbouring page. The values are:
 * whether that page belongs to the same chart, whether an arrangement is being edited, and whether
 * the annotations toolbar is open. While editing or annotating, only pages of the same chart can
 * be reached.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class SwipeAllowedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3)
                return true;

            var isSameChart = values[0] is bool same && same;
            var isLocked = values.Skip(1).Any(v => v is bool locked && locked);
            return isSameChart || !isLocked;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
