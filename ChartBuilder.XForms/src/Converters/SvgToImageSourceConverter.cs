/*
 * Turns an SVG name into an image source of the AppResources assembly rendered at the size given
 * as the converter parameter, e.g. a 22 x 22 tab bar icon.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Resources;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class SvgToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string name) || string.IsNullOrEmpty(name))
                return null;

            int.TryParse(parameter?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var size);
            return SvgImageSource.FromResource($"ChartBuilder.Core.Resources.{name}", typeof(AppResources).Assembly, size, size, true, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
