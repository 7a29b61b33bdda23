/*
 * Formats decimals by truncating to a fixed number of places, and uses this to render tempo as a
 * BPM label.
 */
using System;
using System.Globalization;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.Core.Utility
{
    public static class DecimalExtensions
    {
        public static string FormatToNearestNumber(this Decimal value, uint decimalPlaces)
        {
            decimal factor = Convert.ToDecimal(Math.Pow(10, decimalPlaces));
            // Truncates toward zero instead of rounding. For example, 120.56 with one place
            // becomes Truncate(1205.6) = 1205, and 1205 / 10 gives "120.5", with the separator set
            // by the current UI culture.
            return ((Math.Truncate(factor * value)) / factor)
                .ToString(CultureInfo.CurrentUICulture);
        }

        public static string ToBpmString(this decimal bpm, bool addBpmPostfix = true)
        {
            // A zero or negative tempo produces no text at all, even when a postfix is requested.
            if (bpm <= 0)
            {
                return string.Empty;
            }

            var bpmNumeric = bpm.FormatToNearestNumber(1);
            var postfix = addBpmPostfix ?  " " + AppResources.BeatsPerMinuteText : string.Empty;
            return bpmNumeric + postfix;
        }
    }
}
