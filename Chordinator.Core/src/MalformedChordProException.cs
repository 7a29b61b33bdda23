/*
 * Reports a ChordPro formatting failure with its line number and text. It copies the offending
 * character and position from an optional UnexpectedCharacterException.
 */
using System;

namespace Chordinator.Core
{
    public class MalformedChordProException : Exception
    {
        public string ChordPro { get; }
        public long LineNumber { get; }
        public override string Message => "ChordPro is not formatted correctly.";
        public char UnexpectedCharacter { get; private set; }
        public int IndexInLine { get; private set; }

        public MalformedChordProException(long lineNumber, string chordPro, UnexpectedCharacterException unexpectedCharacterException = null)
        {
            LineNumber = lineNumber;
            ChordPro = chordPro;
            // Without an inner exception, UnexpectedCharacter keeps its default '\0' and
            // IndexInLine stays 0.
            if (unexpectedCharacterException != null)
            {
                UnexpectedCharacter = unexpectedCharacterException.UnexpectedCharacter;
                IndexInLine = unexpectedCharacterException.IndexInLine;
            }
        }
    }
}
