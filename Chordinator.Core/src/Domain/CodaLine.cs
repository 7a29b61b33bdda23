/*
 * A numbered line of measures; the measure list starts empty and cannot be replaced.
 */
using System.Collections.Generic;

namespace Chordinator.Core.Domain
{
    public class CodaLine
    {
        public CodaLine()
        {
            Measures = new List<CodaMeasure>();
        }

        public long LineNumber { get; set; }
        public List<CodaMeasure> Measures { get;  }
    }
}
