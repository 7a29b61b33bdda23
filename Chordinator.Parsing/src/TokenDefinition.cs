/*
 * Pairs a compiled regex with a token type and precedence, and reports every match in a string as
 * a TokenMatch with its index and length. FindMatches is an iterator, so no matching happens until
 * its result is enumerated. Each match is bounded by ParserBase.TimeoutSeconds.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Chordinator.Parsing
{
    internal class TokenDefinition
    {
        readonly Regex _regex;
        readonly TokenType _type;
        readonly int _precedence;

        public TokenDefinition(TokenType type, string pattern, int precedence)
        {
            _regex = new Regex(pattern, RegexOptions.Compiled, TimeSpan.FromSeconds(ParserBase.TimeoutSeconds));
            _type = type;
            _precedence = precedence;
        }

        public IEnumerable<TokenMatch> FindMatches(string input)
        {
            MatchCollection matches;
            try
            {
                matches = _regex.Matches(input);
            }
            catch (RegexMatchTimeoutException e)
            {
                throw new Exception("Unable to parse Input: " + input + ". " + e.Message + ".");
            }
            
            for (var i = 0; i < matches.Count; i++)
            {
                yield return new TokenMatch { Position = matches[i].Index, Length = matches[i].Length, Type = _type, Precedence = _precedence };
            }
        }
    }
}
