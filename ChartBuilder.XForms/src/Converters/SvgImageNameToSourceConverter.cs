/*
 * Maps an SVG name to an embedded resource in the AppResources assembly, removing every "res:"
 * marker, so "res:support.svg" loads "ChartBuilder.Core.Resources.support.svg". A null or empty
 * name gives null.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Resources;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class SvgImageNameToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string name && !string.IsNullOrEmpty(name))
            {
                return SvgImageSource.FromResource($"ChartBuilder.Core.Resources.{name.Replace("res:", null)}", typeof(AppResources).Assembly);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
