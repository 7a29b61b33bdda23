/*
 * One beat of a measure as a list of blocks, created empty and never replaced.
 */
using System.Collections.Generic;

namespace Chordinator.Core.Domain
{
    public class CodaBeat
    {
        public CodaBeat()
        {
            Blocks = new List<CodaBlock>();
        }

        public List<CodaBlock> Blocks { get; }
    }
}
