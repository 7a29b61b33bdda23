/*
 * Multi-binding converter that gives true only when every bound value is a bool true, and that can
 * push true back to all of its sources.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = false;
            // A target type that cannot hold a bool gets false rather than an exception; an empty
            // values array skips the loop and returns true.
            if (values == null || !targetType.IsAssignableFrom(typeof(bool)))
            {
                return false;
            }

            foreach (var v in values)
            {
                if (v is bool bval)
                {
                    val = bval;
                }
                else
                {
                    // Any value that is not a bool, including null, makes the result false.
                    return false;
                }

                if (!val)
                {
                    return false;
                }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            bool val = false;
            // A target type that cannot hold a bool, or a value that is not a bool, returns null
            // and leaves the sources unchanged.
            if (value is bool bval && !targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            {
                val = bval;
            }
            else
            {
                return null;
            }

            // We can only provide a definitive answer in one case. If the value is true, then we can say
            // we are also true. Otherwise, we don't know.
            if (val)
            {
                return targetTypes.Select(t => (object)true).ToArray();
            }

            return null;
        }
    }
}
