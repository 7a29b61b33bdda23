/*
 * Read-only filter choice for setlist lists: a display name, an option value and a start-to-end
 * date range, all fixed by the constructor.
 */
using ChartBuilder.Core.Analytics;
using System;

namespace ChartBuilder.Core.Domain
{
    public class SetlistListFilterOption
    {
        public SetlistListFilterOption(string name, DateTime startDate, DateTime endDate, SetlistFilterOption option)
        {
            this.Name = name;
            this.Option = option;
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public SetlistFilterOption Option { get; }

        public string Name { get; }
    }
}
