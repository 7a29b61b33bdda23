/*
 * Token kinds; Bar, Note and Triplet come only from CodaTokenizer, and NotSet is the initial
 * previous-token type.
 */
namespace Chordinator.Parsing
{
    public enum TokenType
    {
        NotSet,
        SquareBracketLeft,
        SquareBracketRight,
        Chord,
        Root,
        Bass,
        Text,
        TrailingLyricWhiteSpace,
        TrailingChordWhiteSpace,
        NewLine,
        Bar,
        Note,
        Triplet,
        Pipe
    }
}
