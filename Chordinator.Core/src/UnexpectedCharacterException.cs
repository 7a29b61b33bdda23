/*
 * Records which character was unexpected and its index in the line, and shows both in a fixed
 * Message. CodaMeasure throws it for a triplet "/".
 */
using System;

namespace Chordinator.Core
{
    public class UnexpectedCharacterException : Exception
    {
        public char UnexpectedCharacter { get; }
        public int IndexInLine { get; }
        public override string Message => $"Unexpected Character [{UnexpectedCharacter}] found at position [{IndexInLine}].";

        public UnexpectedCharacterException(char character, int indexInLine)
        {
            UnexpectedCharacter = character;
            IndexInLine = indexInLine;
        }
    }
}
