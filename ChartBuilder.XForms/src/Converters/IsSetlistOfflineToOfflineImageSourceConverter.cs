/*
 * Picks the offline or the online SVG icon from the AppResources assembly, according to a
 * setlist's offline flag.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Resources;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class IsSetlistOfflineToOfflineImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast requires a bool: null throws NullReferenceException, and any other
            // type throws InvalidCastException.
            bool isOfflineSetlist = (bool)value;

            if (isOfflineSetlist)
            {
                return SvgImageSource.FromResource("ChartBuilder.Core.Resources.offlineitem.svg",
                                typeof(AppResources).Assembly);
            }
            else
            {
                return SvgImageSource.FromResource("ChartBuilder.Core.Resources.onlineitem.svg",
                                typeof(AppResources).Assembly);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
