/*
 * Finds the next given weekday and formats dates for the current culture, logging and falling back
 * instead of throwing.
 */
using System;
using System.Globalization;

namespace ChartBuilder.Core.Utility
{
    public static class DateTimeExtensions
    {
        public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek)
        {
            int start = (int) from.DayOfWeek;
            int target = (int) dayOfWeek;
            // The result is always strictly later, so the same weekday jumps a full week. From
            // Wednesday (3) to Monday (1): 1 <= 3, so target becomes 8 and 5 days are added; the
            // time of day is kept.
            if (target <= start)
                target += 7;
            return from.AddDays(target - start);
        }

        public static string SafeToString(this DateTime dateValue, string format = null)
        {
            if (string.IsNullOrEmpty(format))
            {
                 return dateValue.ToString();
            }
            // The invariant-culture text is kept as the fallback in case current-culture
            // formatting throws below.
            var output = dateValue.ToString(format, CultureInfo.InvariantCulture);
            try
            {
                output = dateValue.ToString(format);
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Error(ex, "Exception occurred trying to parse DateTime to '" + format + "' for culture " + CultureInfo.CurrentCulture.Name);
            }

            return output;
        }

        public static string SafeToLongDateString(this DateTime dateValue)
        {
            // Callers get an empty string when long-date formatting fails for the current culture.
            string output = "";
            try
            {
                output = dateValue.ToLongDateString();
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Error(ex, "Exception occurred trying to parse DateTime to LongDateString for culture " + CultureInfo.CurrentCulture.Name);
            }

            return output;
        }
    }
}
