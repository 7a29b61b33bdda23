/*
 * Mirror of a chart Section used inside placeholders. ToSection and FromSection copy the same
 * thirteen properties in opposite directions, so converting to a Section and back keeps all of
 * them. A property added here needs to be added to both methods or it is lost on conversion.
 */
namespace ChartBuilder.Core.Domain
{
    public class PlaceholderSection
    {
        /// <summary>
        /// ID, ParentID and SectionID are three separate values, and each one is copied as is in
        /// both directions.
        /// </summary>
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public string ColorCircleLight { get; set; }
        public string ColorCircleDark { get; set; }
        public string ColorText { get; set; }
        public string ColorBg { get; set; }
        public string ColorBorder { get; set; }
        /// <summary>
        /// SongMapRepeat and SongMapRepeatCount are copied on their own; nothing here ties the
        /// count to the flag.
        /// </summary>
        public bool SongMapRepeat { get; set; }
        public int SongMapRepeatCount { get; set; }
        public bool RhythmOnly { get; set; }
        public int SectionID { get; set; }

        /// <summary>
        /// Builds a new Section from this object's values; only the listed properties are set on
        /// it.
        /// </summary>
        public Section ToSection()
        {
            return new Section
            {
                Abbreviation = Abbreviation,
                ColorBg = ColorBg,
                ColorBorder = ColorBorder,
                ColorCircleDark = ColorCircleDark,
                ColorCircleLight = ColorCircleLight,
                ColorText = ColorText,
                ID = ID,
                Name = Name,
                ParentID = ParentID,
                RhythmOnly = RhythmOnly,
                SongMapRepeat = SongMapRepeat,
                SongMapRepeatCount = SongMapRepeatCount,
                SectionID = SectionID
            };
        }

        /// <summary>
        /// Used as a method group by Placeholder.FromChart; a null section throws.
        /// </summary>
        public static PlaceholderSection FromSection(Section section)
        {
            return new PlaceholderSection
            {
                Abbreviation = section.Abbreviation,
                ColorBg = section.ColorBg,
                ColorBorder = section.ColorBorder,
                ColorCircleDark = section.ColorCircleDark,
                ColorCircleLight = section.ColorCircleLight,
                ColorText = section.ColorText,
                ID = section.ID,
                Name = section.Name,
                ParentID = section.ParentID,
                RhythmOnly = section.RhythmOnly,
                SongMapRepeat = section.SongMapRepeat,
                SongMapRepeatCount = section.SongMapRepeatCount,
                SectionID = section.SectionID
            };
        }
    }
}
