/*
 * Groups parts under a category ID and title; SongDetails.PartCategories holds these.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class PartCategory
    {
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public IEnumerable<Part> Parts { get; set; }
    }
}
