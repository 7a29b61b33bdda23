/*
 * Builds a song count label from localised singular and plural words: exactly 1 uses SongText,
 * every other int, including 0 and negatives, uses SongsText, and any value that is not an int
 * gives null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.XForms.Converters
{
    public class SongCountToDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int num)
            {
                return num == 1 ? $"1 {AppResources.SongText}" : $"{num} {AppResources.SongsText}";
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
