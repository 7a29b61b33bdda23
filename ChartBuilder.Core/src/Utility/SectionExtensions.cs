/*
 * Decides how song sections display under the chart customizations. Full mode shows everything,
 * and any other mode hides repeats, judged by the MD flags when MD notes are on and by the
 * ChordPro flags otherwise. Condensed mode also labels repeated sections with a count.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.Core.Utility
{
    public static class SectionExtensions
    {
        public static bool ShouldShow(this Section section, ChartCustomizations chartCustomizations)
        {
            var shouldShow = chartCustomizations.SongSectionTypeApplied == SongSectionType.Full;
            if (!shouldShow)
            {
                // && binds tighter than ||, so this reads (MD off and not a ChordPro repeat) or
                // (MD on and not an MD repeat).
                shouldShow = !chartCustomizations.IsMDNotesEnabled && !section.ChordProRepeat || 
                             chartCustomizations.IsMDNotesEnabled && !section.MdRepeat;

            }

            return shouldShow;
        }

        public static bool ShouldShowLines(this Section section, ChartCustomizations chartCustomizations)
        {
            var shouldShow = chartCustomizations.SongSectionTypeApplied == SongSectionType.Full;
            if (!shouldShow)
            {
                // Unlike ShouldShow, this checks the ChordPro flag whatever the MD setting, and it
                // also hides sections whose ParentID is not 0.
                shouldShow = !section.ChordProRepeat &&
                             section.ParentID == 0;
            }

            return shouldShow;
        }

        public static string DetermineSectionName(this Section section, ChartCustomizations chartCustomizations)
        {
            var sectionName = section.Name;
            var isCondensed = chartCustomizations.SongSectionTypeApplied == SongSectionType.Condensed;
            var isCondensedAndRepeated = isCondensed && section.ChordProRepeatCount > 1 && !chartCustomizations.IsMDNotesEnabled;
            var isCondensedAndRepeatedMD = isCondensed && section.MdRepeatCount > 1 && chartCustomizations.IsMDNotesEnabled;
            var isRepeated = isCondensedAndRepeated || isCondensedAndRepeatedMD;
            // For example, in condensed mode with MD notes off, "Chorus" with ChordProRepeatCount
            // 3 and ChordProRepeat false becomes "Chorus 3x". A count of 1, or a hidden section,
            // keeps the plain name.
            if (section.ShouldShow(chartCustomizations) && isRepeated)
            {
                var repeatCount = chartCustomizations.IsMDNotesEnabled ? section.MdRepeatCount : section.ChordProRepeatCount;
                sectionName = $"{section.Name} {repeatCount}x";
            }

            return sectionName;
        }

        public static bool HasDuplicates(this IEnumerable<Section> sections)
        {
            // Compares IDs only, and an empty sequence gives false.
            return sections
                .Select(s => s.ID)
                .GroupBy(x => x)
                .Any(g => g.Count() > 1);
        }
    }
}
