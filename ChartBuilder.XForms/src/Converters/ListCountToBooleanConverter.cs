/*
 * Maps whether a bound list is empty to a bool for bindings.
 */
using System;
using System.Globalization;
using System.Collections;

using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    /// <summary>
    /// Returns true if the input list is null or its count is 0.
    /// Pass any parameter to test for non-empty lists instead.
    /// </summary>
    public class ListCountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            if (value == null)
            {
                // Null counts as empty, so it gives true without a parameter and false with one.
                return parameter == null;
            }

            // A non-null value must implement IList; other collections, such as a bare
            // IEnumerable, throw InvalidCastException.
            var ret = ((IList)value).Count == 0;

            return parameter == null ? ret : !ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the value unchanged.
            return value;
        }
    }
}
