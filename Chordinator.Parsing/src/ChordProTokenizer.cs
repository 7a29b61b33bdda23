/*
 * Splits a character array into Token objects one call at a time, tracking the read position, the
 * column within the current line and the type of the previous token. The previous token type
 * decides how a character is read: after '[' a run up to the next bracket becomes a Chord and '|'
 * becomes a Pipe. A space becomes trailing lyric or trailing chord whitespace, depending on
 * whether it follows text or ']'. Every token stays in Tokens and the newest one is returned;
 * CodaTokenizer reuses this through the protected members and the virtual ParseToken and
 * ParseText.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Chordinator.Core;
using System.Globalization;

namespace Chordinator.Parsing
{
    internal class ChordProTokenizer
    {
        public ChordProTokenizer(char[] data)
        {
            Data = data;
            Tokens = new List<Token>();
        }

        /// <summary>
        /// Every token read so far; it is never cleared.
        /// </summary>
        protected List<Token> Tokens { get; }

        protected int Index { get; set; }

        /// <summary>
        /// Column reported in UnexpectedCharacterException; line breaks reset it.
        /// </summary>
        protected int IndexWithinLine { get; set; }

        protected TokenType LastTokenType { get; set; }

        public char[] Data { get; }
        
        /// <summary>
        /// Callers must check this before ParseToken, because NextChar indexes Data directly.
        /// </summary>
        public bool HasNextToken() => Index < Data.Length;

        /// <summary>
        /// Index of the newest token, or -1 before the first one; ParseToken uses it to tell
        /// whether anything has been read yet.
        /// </summary>
        protected int Last => Tokens.Count - 1;
        
        protected char NextChar => Data[Index];

        protected void AddToken(int position, TokenType type) => Tokens.Add(new Token(position, type));

        protected int ParseChord(int position) => Parse(position, TokenType.Chord, c => c != ']' && c != '[');

        protected void IncrementIndex(int amount, bool resetLineAmount = false)
        {
            Index += amount;
            if (resetLineAmount) IndexWithinLine = 0;
            else IndexWithinLine += amount;
        }

        /// <summary>
        /// Scans from position while the predicate holds and data remains, adds a token for the run
        /// and returns its length without moving Index. The stopping character is excluded: for
        /// 'Am]' under the chord predicate the scan stops on ']' and the length is 2. A run that
        /// reaches the end of the data keeps its last character, and a first character that fails
        /// the predicate gives length 0.
        /// </summary>
        protected int Parse(int position, TokenType type, Func<char, bool> continueParsing)
        {
            var from = position;
            var length = 0;
            char c;
            bool shouldParse;
            do
            {
                c = Data[position];
                position++;
                shouldParse = position < Data.Length && continueParsing(c);
            } while (shouldParse);

            if (!continueParsing(c))
            {
                length = position - from - 1;
            }
            else
            {
                length = position - from;
            }

            Tokens.Add(new Token(from, length, type));
            
            return length;
        }

        /// <summary>
        /// Reads one token at Index, advances past it and returns the newest token. It returns null
        /// for a leading newline, or for carriage returns and form feeds at the end of input. Tabs,
        /// misplaced spaces and a ']' that follows neither a chord nor a pipe throw
        /// UnexpectedCharacterException.
        /// </summary>
        public virtual Token ParseToken()
        {
            switch (NextChar)
            {
                // Carriage returns and form feeds are skipped by reading the next token directly,
                // so '\r\n' yields a single NewLine.
                case '\r':
                case '\f':
                    IncrementIndex(1, true);
                    return HasNextToken() ? ParseToken() : null;
                case '\n':
                    // Newlines before any token produce nothing.
                    if(Last >= 0)
                    {
                        AddToken(Index, TokenType.NewLine);
                        IncrementIndex(1, true);
                    }
                    else
                    {
                        LastTokenType = TokenType.NotSet;
                        IncrementIndex(1);
                        return null;
                    }
                    break;
                case '[':
                    AddToken(Index, TokenType.SquareBracketLeft);
                    IncrementIndex(1);
                    break;
                case ']':
                    // With no earlier token nothing is added or consumed, and the empty-list check
                    // below throws.
                    if (Last >= 0)
                    {
                        if(new[] { TokenType.Chord, TokenType.Pipe }.Contains(LastTokenType))
                        {
                            AddToken(Index, TokenType.SquareBracketRight);
                            IncrementIndex(1);
                        }
                        else
                        {
                            throw new UnexpectedCharacterException(NextChar, IndexWithinLine);
                        }
                    }
                    break;
                // '|' is a Pipe only straight after '['; otherwise the guard fails and it falls to
                // default as ordinary text.
                case '|' when LastTokenType == TokenType.SquareBracketLeft:
                    AddToken(Index, TokenType.Pipe);
                    IncrementIndex(1);
                    break;
                case '\t':
                    throw new UnexpectedCharacterException(NextChar, IndexWithinLine);
                default:
                    if (ChordProParser.InvalidCharacters.Contains(NextChar))
                    {
                        IncrementIndex(1);
                        break;
                    }

                    // SpaceSeparator also covers non-breaking and other Unicode spaces. A space
                    // after text or ']' becomes a one-character token. A second space in a row, or
                    // one at the start of a line, throws because the previous type is then
                    // whitespace or NewLine.
                    if (CharUnicodeInfo.GetUnicodeCategory(NextChar) == UnicodeCategory.SpaceSeparator)
                    {
                        if (Last >= 0)
                        {
                            if (new[] { TokenType.Text }.Contains(LastTokenType))
                            {
                                AddToken(Index, TokenType.TrailingLyricWhiteSpace);
                                IncrementIndex(1);
                            }
                            else if (new[] { TokenType.SquareBracketRight }.Contains(LastTokenType))
                            {
                                AddToken(Index, TokenType.TrailingChordWhiteSpace);
                                IncrementIndex(1);
                            }
                            else
                            {
                                throw new UnexpectedCharacterException(NextChar, IndexWithinLine);
                            }
                        }
                    } 
                    else if (Last >= 0 && new[] { TokenType.SquareBracketLeft }.Contains(LastTokenType))
                    {
                        // Right after '[' the run up to the next bracket is the chord text, spaces
                        // included.
                        IncrementIndex(ParseChord(Index));
                    }
                    else
                    {
                        ParseText(Index);
                    }
                    break;
            }

            // The list is empty here only when nothing has been read at all, for example input
            // that starts with a space or ']'.
            var lastToken = Tokens.Count - 1;
            if (lastToken < 0)
            {
                throw new UnexpectedCharacterException(NextChar, IndexWithinLine);
            }
            LastTokenType = Tokens[lastToken].Type;
            return Tokens[lastToken];
        }
        /// <summary>
        /// Text runs stop at brackets and any whitespace, so each word is a separate token.
        /// </summary>
        protected virtual void ParseText(int position) => IncrementIndex(Parse(position, TokenType.Text, c => c != '[' && c != ']' && c != '\n' && c != '\r' && !char.IsWhiteSpace(c)));
    }
}
