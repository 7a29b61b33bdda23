/*
 * Options for a discovery request: an OnlyWithCharts flag, false by default, and four list sizes.
 */
namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class DiscoveryRequestDTO
    {
        /// <summary>
        /// Each of the four counts starts at 18 unless set.
        /// </summary>
        const int DEFAULT_COUNT = 18;

        public bool OnlyWithCharts { get; set; }
        public int TopSongsCount { get; set; } = DEFAULT_COUNT;
        public int NewReleasesCount { get; set; } = DEFAULT_COUNT;
        public int TopArtistsCount { get; set; } = DEFAULT_COUNT;
        public int TopAlbumsCount { get; set; } = DEFAULT_COUNT;
    }
}
