/*
 * Plain record of one regex match, with its defining type and precedence.
 */
namespace Chordinator.Parsing
{
    internal class TokenMatch
    {
        public TokenType Type { get; set; }

        public int Position { get; set; }

        public int Length { get; set; }

        public int Precedence { get; set; }
    }
}
