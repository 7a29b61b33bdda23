/*
 * A token is a span of a shared character array: Position is where it starts and Length its size,
 * which is one for single-character tokens. GetString copies that span, so it must be given the
 * array the tokenizer read.
 */
namespace Chordinator.Parsing
{
    internal class Token
    {
        public int Position { get; private set; }

        public int Length { get; private set; }
        
        public TokenType Type { get; private set; }

        public Token(int position, int length, TokenType type)
        {
            Position = position;
            Length = length;
            Type = type;
        }

        public Token(int position, TokenType type)
        {
            Position = position;
            Length = 1;
            Type = type;
        }        

        public string GetString(char[] chars)
        {
            var stringChars = new char[Length];
            System.Array.Copy(chars, Position, stringChars, 0, Length);
            return new string(stringChars);
        }

        public override string ToString() => $"[Token: Position={Position}, Length={Length}, Type={Type}]";
    }
}
