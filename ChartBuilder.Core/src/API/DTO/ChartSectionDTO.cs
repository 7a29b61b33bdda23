namespace ChartBuilder.Core.API.DTO
{
    public class ChartSectionDTO
    {
        public ChartSectionDTO()
        {
        }

        public int SongSectionID { get; set; }
        public int ParentID { get; set; }
        public string Title { get; set; }
        public string Abbreviation { get; set; }
        public string ColorCircleLight { get; set; }
        public string ColorCircleDark { get; set; }
        public string ColorText { get; set; }
        public string ColorBg { get; set; }
        public string ColorBorder { get; set; }
        public bool SongMapRepeat { get; set; }
        public int SongMapRepeatCount { get; set; }
        public bool ChordProRepeat { get; set; }
        public int ChordProRepeatCount { get; set; }
        public bool MdRepeat { get; set; }
        public int MdRepeatCount { get; set; }
        public bool RhythmOnly { get; set; }
        public string MdNotes { get; set; }
        public string Key { get; set; }
        public int KeyID { get; set; }
        public int SectionID { get; set; }
        public string ChordPro { get; set; }
        public string Coda { get; set; }
    }
}
