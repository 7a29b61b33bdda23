/*
 * One segment of a ChordPro line: its link and chord kinds, an optional chord or measure note, and
 * lyric text. Chord and note start out null.
 */
namespace Chordinator.Core.Domain
{

    public class ChordProBlock
    {
        public LinkType LinkType { get; set; } = LinkType.None;
        public ChordType ChordType { get; set; } = ChordType.None;
        public Chord Chord { get; set; } = null;
        public MeasureNote MeasureNote { get; set; } = null;
        public string Lyric { get; set; }

        public override string ToString()
        {
            return $"[ChordProBlock: LinkType={LinkType}, ChordType={ChordType}, Chord={Chord}, Note={MeasureNote}, Lyric={Lyric}]";
        }
    }
}
