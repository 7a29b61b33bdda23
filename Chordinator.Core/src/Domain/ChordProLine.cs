/*
 * Groups the blocks parsed from one ChordPro line with its line number and a rhythm-only flag.
 * Blocks starts as an empty list.
 */
using System.Collections.Generic;

namespace Chordinator.Core.Domain
{
    public class ChordProLine
    {
        public long LineNumber { get; set; }
        public List<ChordProBlock> Blocks { get; set; }
        public bool IsRhythmOnly { get; set; }

        public ChordProLine()
        {
            Blocks = new List<ChordProBlock>();
        }

        public override string ToString()
        {
            return $"[LineNumber={LineNumber}, Blocks={Blocks.Count}, IsRhythmOnly={IsRhythmOnly}]";
        }
    }
}
