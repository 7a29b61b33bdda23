/*
 * Holds a chord's parsed parts alongside the text it came from. It rebuilds its display text from
 * those parts only when marked valid, and Clone copies every part into a new instance.
 */
namespace Chordinator.Core.Domain
{
    public class Chord
    {
        public string OriginalText { get; private set; } = "";

        public Chord(string originalText)
        {
            OriginalText = originalText;
        }

        public string Root { get; set; }
        public string Quality { get; set; }
        public string Extension { get; set; }
        public string Bass { get; set; }

        public string Text
        {
            get
            {
                // For Root "G", Quality "m", Extension "7", Bass "D" and Padding " ", Text becomes
                // "Gm7/D "; the slash appears only when Bass has non-whitespace text.
                string slash = string.IsNullOrWhiteSpace(Bass) ? "" : "/";
                // Unless IsValid is set, the parts are ignored and the constructor's text comes
                // back unchanged.
                if (!IsValid)
                {
                    return OriginalText;
                }
                return Root + Quality + Extension + slash + Bass + Padding;
            }
            
        }

        public bool IsValid { get; set; }
		public string Padding { get; set; }

		public Chord Clone()
		{
			return new Chord(OriginalText)
            {
                Root = Root,
                Quality = Quality,
                Extension = Extension,
                Bass = Bass,
				Padding = Padding,
                IsValid = IsValid
            };
		}

		public override string ToString()
		{
            return "[Chord: Root=" + Root + ", Quality=" + Quality + ", Extension=" + Extension
                + ", Bass=" + Bass + ", Text=" + Text + ", Padding=" + Padding + "]";
		}

    }
}
