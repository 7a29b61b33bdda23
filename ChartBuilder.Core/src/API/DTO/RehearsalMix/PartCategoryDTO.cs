/*
 * Groups rehearsal mix parts under a category; Parts is not initialized, so it is null unless
 * assigned.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.RehearsalMix
{
    public class PartCategoryDTO
    {
        public PartCategoryDTO()
        {
        }

        public int CategoryID { get; set; }
        public string Title { get; set; }
        public IEnumerable<PartDTO> Parts { get; set; }
    }
}
