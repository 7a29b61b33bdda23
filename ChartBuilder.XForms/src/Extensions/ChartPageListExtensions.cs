using ChartBuilder.XForms.Utility;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.XForms.Extensions
{
    public static class ChartPageListExtensions
    {
        /// <summary>
        /// Flattens the Sections property from all pages in a collection, ignoring any null Sections values.
        /// </summary>
        public static List<FormsMeasuredSection> SectionList(this IEnumerable<BaseChartPage> pages)
        {
            var combinedList = new List<FormsMeasuredSection>();

            if (pages != null && pages.Any())
            {
                foreach (var page in pages)
                {
                    if (page.Sections != null)
                        combinedList.AddRange(page.Sections);
                }
            }

            return combinedList;
        }
    }
}
