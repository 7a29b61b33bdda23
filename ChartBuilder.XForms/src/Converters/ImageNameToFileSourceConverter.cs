/*
 * Maps an image name to an embedded resource in the AppResources assembly, removing every "res:"
 * marker, so "res:logo.png" loads "ChartBuilder.Core.Resources.logo.png". A null or empty name
 * gives null.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Resources;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class ImageNameToFileSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string name && !string.IsNullOrEmpty(name))
            {
                name = name.Replace("res:", null);
                ImageSource newSource = ImageSource.FromResource($"ChartBuilder.Core.Resources.{name}", typeof(AppResources).Assembly);

                return newSource;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
