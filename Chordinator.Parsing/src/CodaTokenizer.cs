/*
 * Coda variant of ChordProTokenizer: '|' is always a Bar, '*' a Triplet and a plain space an
 * error. Chords in brackets and line breaks follow the base rules.
 */
using System;
using Chordinator.Core;

namespace Chordinator.Parsing
{
    internal class CodaTokenizer : ChordProTokenizer
    {
        public CodaTokenizer(char[] data)
            : base(data)
        {
		}


        public override Token ParseToken()
        {
            switch (NextChar)
            {
                case '|':
                    AddToken(Index, TokenType.Bar);
                    IncrementIndex(1);
                    break;
                case '*':
                    AddToken(Index, TokenType.Triplet);
                    IncrementIndex(1);
                    break;
                case ' ':
					throw new UnexpectedCharacterException(NextChar, IndexWithinLine);
                default:
                    if (base.ParseToken() == null)
                        return null;
                    break;
            }

            LastTokenType = Tokens[Tokens.Count - 1].Type;
            return Tokens[Tokens.Count - 1];
        }

        /// <summary>
        /// Replaces the base word scan, so each text character becomes its own Note token.
        /// </summary>
        protected override void ParseText(int position)
        {
            AddToken(position, TokenType.Note);
            IncrementIndex(1);
        }
    }
}
