/*
 * Formats a number of seconds as minutes and seconds for display, and shows "--:--" for any value
 * that is not a double.
 */
using System;
using ChartBuilder.Core.Domain;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class SecondsToDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var duration = "--:--";

            if (value is double seconds)
            {
                var time = TimeSpan.FromSeconds(seconds);
                // Minutes come from flooring TotalMinutes and are not wrapped at the hour: 125.7
                // gives "02:05", and 3725 gives "62:05".
                var minutes = Math.Floor(time.TotalMinutes).ToString("00");
                var seconds2 = time.Seconds.ToString("00");
                duration = string.Format("{0}:{1}", minutes, seconds2);
            }

            return duration;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
