/*
 * Chart view model for one song in a setlist, filled by Initialize with the setlist entry, its
 * original chart, the chosen key and an arrangement offset.
 */
using System.Linq;

using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public class SetlistChart : Chart
    {
        public void Initialize(SetlistSong setlistSong, Chart originalChart, string key)
        {
            this.SetlistSong = setlistSong;
            this.OriginalChart = originalChart;
            // Placeholder entries keep their own stored key, and other entries use the key passed
            // in.
            this.Key = setlistSong.ShowPlaceholder ? setlistSong.Key : key;

            var originalSectionIds = originalChart.Sections.Select(s => s.ID).ToList();

            // This counts leading setlist sections until one matches a section ID in the original
            // chart. For sections A, B, C where only C matches, the offset is 2, and with no match
            // it equals the section count.
            foreach (var sectionSong in setlistSong.Sections)
            {
                if (originalSectionIds.Contains(sectionSong.SongSectionID))
                {
                    break;
                }

                ArrangementEditOffset++;
            }
        }

        public string Key { get; set; }
        public SetlistSong SetlistSong { get; private set; }
        public Chart OriginalChart { get; private set; }
        public int ArrangementEditOffset { get; private set; }
    }
}
