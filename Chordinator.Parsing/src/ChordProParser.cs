/*
 * Turns ChordPro-style text, where chords sit in square brackets inline with lyrics, into a list
 * of ChordProLine objects made of ChordProBlock pieces. Parse pulls tokens one at a time from
 * ChordProTokenizer and keeps one open block and one open line. The block is flushed when a new
 * bracket, a space, a newline or the end of input arrives. A running linkType value carries across
 * blocks to record whether a chord splits a word, and SetEndingBlockLinkType settles it when a
 * block closes. In Relaxed mode the text is first cleaned by SanitizeChordPro, and chord strings
 * become Chord objects through the inherited ParseChord.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using Chordinator.Core;
using Chordinator.Core.Domain;

namespace Chordinator.Parsing
{
    public class ChordProParser : ParserBase
    {
        /// <summary>
        /// Prefix added to a block's lyric when that block is already typed Chord as its text
        /// arrives, i.e. when a chord was followed by a space before the word.
        /// </summary>
        readonly string _leadingChordPadding;

        /// <summary>
        /// Padding given to the chord or measure note of a block whose lyric is blank, applied in
        /// FormatIfEmptyLyric.
        /// </summary>
        readonly string _emptyChordPadding;

        /// <summary>
        /// Characters the tokenizer skips without producing a token; a new array is built on every
        /// read.
        /// </summary>
        public static IReadOnlyList<char> InvalidCharacters => new[] { '\v', '\x0085', '\x2028', '\x2029' };

        /// <summary>
        /// Splits a quality string into an optional leading 5 and a quality word for ParseQuality;
        /// both groups may match nothing.
        /// </summary>
        static readonly Regex _qualityRegex = new Regex(@"(?<PreQualityExtension>[5])*(?<Quality>[Mm]aj|[Mm]|aug|dim|sus)*", RegexOptions.Compiled, TimeSpan.FromSeconds(ParserBase.TimeoutSeconds));

        /// <summary>
        /// Matches runs of two or more plain spaces, which Relaxed mode collapses to one.
        /// </summary>
        static readonly Regex _spacesRegex = new Regex("[ ]{2,}", RegexOptions.Compiled, TimeSpan.FromSeconds(ParserBase.TimeoutSeconds));

        public ChordProParser(string leadingChordPadding = "", string emptyChordPadding = "", ParserMode mode = ParserMode.Strict)
            :base(mode)
        {
            _leadingChordPadding = leadingChordPadding;
            _emptyChordPadding = emptyChordPadding;
        }

        /// <summary>
        /// Returns an empty list for null or whitespace input. Lines that end up with no blocks are
        /// not returned, but each NewLine token still advances the line number, so later lines keep
        /// their position in the text being parsed.
        /// </summary>
        public List<ChordProLine> Parse(string chordpro)
        {
            // Running link state shared between consecutive blocks; it is not reset at a newline,
            // so it carries into the next line.
            var linkType = LinkType.Snug;
            long lineNumber = 1;
            var lines = new List<ChordProLine>();
            var currentLine = new ChordProLine { LineNumber = lineNumber++ };
            ChordProBlock currentBlock = null;
            if (string.IsNullOrWhiteSpace(chordpro))
            {
                return lines;
            }

            // chordpro is reassigned here, so error messages built later quote lines of the
            // sanitized text.
            if (Mode == ParserMode.Relaxed)
            {
                chordpro = SanitizeChordPro(chordpro);
            }

            var tokenizer = new ChordProTokenizer(chordpro.ToCharArray());
            while (tokenizer.HasNextToken())
            {
                Token token = null;
                try
                {
                    token = tokenizer.ParseToken();
                    if (token == null)
                    {
                        continue;
                    }

                    switch (token.Type)
                    {
                        // An opening bracket closes the open block and starts a new one holding
                        // either a chord or, for '[|', a measure bar; the bracket content is the
                        // next token, and a closing bracket must follow it.
                        case TokenType.SquareBracketLeft:
                            var secondToken = tokenizer.ParseToken();
                            var chord = default(Chord);
                            if (secondToken.Type != TokenType.Pipe)
                            {
                                var chordText = secondToken.GetString(tokenizer.Data);
                                chord = ParseChord(chordText);
                                // ParseChord returns null only in Strict mode, so a Relaxed parse
                                // keeps an invalid chord and goes on.
                                if (chord == null)
                                {
                                    throw BuildException(currentLine.LineNumber, chordpro);
                                }
                            }

                            if (currentBlock != null)
                            {
                                // A chord placed right after a word with no space splits that
                                // word. In '[C]hel[G]lo' the C block holding 'hel' goes from Snug
                                // to SnugWrappedChord; a block with any other link type becomes
                                // WrappedChord.
                                if (!string.IsNullOrWhiteSpace(currentBlock.Lyric) && !currentBlock.Lyric.EndsWith(" ", StringComparison.Ordinal))
                                {
                                    linkType = currentBlock.LinkType == LinkType.Snug ? LinkType.SnugWrappedChord : LinkType.WrappedChord;
                                    currentBlock.LinkType = linkType;
                                }

                                // A block left as a chord with no lyric, such as the C in '[C]
                                // [G]', is reclassified as Lyric before it is stored.
                                if (currentBlock.ChordType == ChordType.Chord && string.IsNullOrEmpty(currentBlock.Lyric))
                                {
                                    currentBlock.ChordType = ChordType.Lyric;
                                }

                                currentLine.Blocks.Add(FormatIfEmptyLyric(currentBlock));
                            }

                            // The new block is WrappedChord when the running linkType is
                            // WrappedChord or SnugWrappedChord, as after the split above, so the G
                            // in 'hel[G]lo' is WrappedChord; otherwise it is Snug.
                            currentBlock = new ChordProBlock
                            {
                                Chord = chord,
                                MeasureNote = secondToken.Type != TokenType.Pipe ? null : new MeasureNote("|"),
                                LinkType = linkType == LinkType.WrappedChord || linkType == LinkType.SnugWrappedChord ? LinkType.WrappedChord : LinkType.Snug
                            };
                            linkType = currentBlock.LinkType;

                            // The tokenizer already refuses ']' after anything but a chord or
                            // pipe; this check catches a chord run that stopped at another '[' or
                            // a pipe followed by text.
                            secondToken = tokenizer.ParseToken();
                            if (secondToken.Type != TokenType.SquareBracketRight)
                            {
                                //Expecting right square bracket we only have open square brackets.
                                throw BuildException(currentLine.LineNumber, chordpro);
                            }
                            break;
                        // A newline closes the open block, marks the line rhythm-only when every
                        // block's lyric is blank, and stores the line only if it has at least one
                        // block.
                        case TokenType.NewLine:
                            if (currentBlock != null)
                            {
                                var formattedBlock = FormatIfEmptyLyric(currentBlock);
                                linkType = SetEndingBlockLinkType(linkType, currentLine, formattedBlock);
                                currentLine.Blocks.Add(formattedBlock);
                            }

                            //###NOTE###: Determine if this line is only rhythm.
                            currentLine.IsRhythmOnly = currentLine.Blocks.All(b => string.IsNullOrWhiteSpace(b.Lyric));

                            if(currentLine.Blocks.Count > 0) lines.Add(currentLine);
                            currentLine = new ChordProLine { LineNumber = lineNumber++ };
                            currentBlock = null;
                            break;
                        // A space right after ']' ends the chord part. A block inside a split word
                        // becomes WrappedChord and is stored at once; any other block becomes
                        // Chord and stays open, so the next word becomes its lyric with the
                        // leading padding.
                        case TokenType.TrailingChordWhiteSpace:
                            if (currentBlock == null)
                            {
                                throw BuildException(currentLine.LineNumber, chordpro);
                            }

                            currentBlock.ChordType = currentBlock.LinkType == LinkType.WrappedChord ? ChordType.WrappedChord : ChordType.Chord;
                            // Changes nothing unless the running linkType is WrappedChord; see
                            // SetEndingBlockLinkType.
                            linkType = SetEndingBlockLinkType(linkType, currentLine, currentBlock);

                            if(currentBlock.ChordType == ChordType.WrappedChord)
                            {
                                currentLine.Blocks.Add(FormatIfEmptyLyric(currentBlock));
                                currentBlock = null;
                            }
                            break;
                        // A space after a word keeps the space on the lyric and stores the block
                        // unformatted. In '[C]hello [G]world' the C block is closed here, so [G]
                        // finds no open block and is not treated as splitting a word. A
                        // WrappedChord block becomes WrappedChordSnug.
                        case TokenType.TrailingLyricWhiteSpace:
                            if (currentBlock == null)
                            {
                                throw BuildException(currentLine.LineNumber, chordpro);
                            }

                            if (currentBlock.LinkType == LinkType.WrappedChord)
                            {
                                currentBlock.LinkType = LinkType.WrappedChordSnug;
                                linkType = currentBlock.LinkType;
                            }

                            currentBlock.Lyric = currentBlock.Lyric + " ";
                            currentLine.Blocks.Add(currentBlock);
                            currentBlock = null;
                            break;
                        // Any other token is text: it starts a lyric-only block or becomes the
                        // lyric of the open chord block. Text runs stop at whitespace and
                        // brackets, so the assignment replaces rather than appends.
                        default:
                            var curr = token.GetString(tokenizer.Data);
                            if (currentBlock == null)
                            {
                                currentBlock = new ChordProBlock { Lyric = curr };
                            }
                            else
                            {
                                if (currentBlock.ChordType == ChordType.Chord)
                                {
                                    curr = _leadingChordPadding + curr;
                                }
                                currentBlock.Lyric = curr;
                            }
                            break;
                    }
                }
                catch (UnexpectedCharacterException e)
                {
                    throw BuildException(currentLine.LineNumber, chordpro, e);
                }
            }

            //Don't forget to add last block
            if (currentBlock != null)
            {
                var formattedBlock = FormatIfEmptyLyric(currentBlock);
                linkType = SetEndingBlockLinkType(linkType, currentLine, formattedBlock);
                currentLine.Blocks.Add(formattedBlock);
            }

            //###NOTE###: Determine if this line is only rhythm.
            currentLine.IsRhythmOnly = currentLine.Blocks.All(b => string.IsNullOrWhiteSpace(b.Lyric));

            // Input without a trailing newline finishes its last line here, exactly as the NewLine
            // case would.
            if (currentLine.Blocks.Count > 0) lines.Add(currentLine);
            return lines;
        }

        /// <summary>
        /// Keeps the Extension and Quality split only when the two parts rebuild the whole input.
        /// '5maj' gives Extension '5' and Quality 'maj', while 'm7' matches only 'm' and so falls
        /// back to Quality 'm7' with an empty Extension. Regex timeouts surface as a plain
        /// Exception.
        /// </summary>
        public static ChordQuality ParseQuality(string quality)
        {
            ChordQuality chordQuality = null;
            try
            {
                var match = _qualityRegex.Matches(quality);
                if (match.Count > 0 && match[0].Success)
                {
                    chordQuality = new ChordQuality
                    {
                        Quality = match[0].Groups["Quality"].Value,
                        Extension = match[0].Groups["PreQualityExtension"].Value
                    };
                }
            }
            catch (RegexMatchTimeoutException e)
            {
                throw new Exception("Unable to parse Quality: " + quality + ". " + e.Message + ".");
            }

            if (chordQuality == null || (chordQuality.Extension + chordQuality.Quality != quality))
            {
                chordQuality = new ChordQuality
                {
                    Quality = quality,
                    Extension = String.Empty
                };
            }
            
            return chordQuality;
        }

        /// <summary>
        /// Relaxed-mode cleanup collapses runs of spaces, drops empty lines, removes unbalanced
        /// brackets and trims each line, then rejoins the lines with CRLF. Because blank lines are
        /// dropped, later line numbers can differ from the raw input.
        /// </summary>
        string SanitizeChordPro(string chordPro)
        {
            //###NOTE### Fixes an edge case that would happen in cases where people adjust spacing by inserting spaces outside square brackets.
            chordPro = _spacesRegex.Replace(chordPro, " ");
            // RemoveEmptyEntries drops only truly empty lines; a line of spaces survives the split
            // and becomes an empty string after trimming.
            var lines = chordPro.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var sanitizedLines = new List<string>();
            foreach (var line in lines)
            {
                var sanitizedLine = SanitizeChordProLine(line);
                sanitizedLines.Add(sanitizedLine);
            }
            var sanitized = string.Join("\r\n", sanitizedLines);
            return sanitized;
        }

        /// <summary>
        /// Removes every bracket that has no partner, and a '[' opened while another is still open
        /// orphans the earlier one. In '[C[G]x]' the '[' at 0 is orphaned when the one at 2 opens,
        /// the ']' at 4 closes that one, and the ']' at 6 has nothing open. Removing 6 and then 0
        /// leaves 'C[G]x'.
        /// </summary>
        string SanitizeChordProLine(string chordproLine)
        {
            var unmatchedBrackets = new List<int>();
            var sb = new StringBuilder(chordproLine);
            var unmatchedLeftSquareBrackets = new Stack<int>();
            for(var i = 0; i < chordproLine.Length; i++)
            {
                var c = sb[i];
                if(c == '[')
                {
                    if(unmatchedLeftSquareBrackets.Count > 0) unmatchedBrackets.Add(unmatchedLeftSquareBrackets.Pop());
                    unmatchedLeftSquareBrackets.Push(i);
                }
                else if(c == ']')
                {
                    if(unmatchedLeftSquareBrackets.Count == 0) unmatchedBrackets.Add(i);
                    else unmatchedLeftSquareBrackets.Pop();
                }
            }

            //###NOTE###: Concat both unmatched open and closed square brackets, remove in descending order to not affect index positions of each token.
            unmatchedBrackets = unmatchedLeftSquareBrackets.Concat(unmatchedBrackets).OrderByDescending(i => i).ToList();
            foreach(var unmatchedBracketPosition in unmatchedBrackets)
            {
                sb.Remove(unmatchedBracketPosition, 1);
            }

            // Trimming matters because the tokenizer rejects a space at the start of a line.
            chordproLine = sb.ToString().Trim();
            return chordproLine;
        }

        /// <summary>
        /// Acts only when the running link type is WrappedChord. With a blank lyric the split is
        /// undone: the last stored block goes from SnugWrappedChord to Snug, or otherwise to
        /// WrappedChordSnug, and the closing block becomes Snug. With a lyric the closing block
        /// becomes WrappedChordSnug. Returns the closing block's new link type, or the input
        /// unchanged. In the blank case the line must already hold a block.
        /// </summary>
        LinkType SetEndingBlockLinkType(LinkType previousLinkType, ChordProLine line, ChordProBlock block)
        {
            var linkType = previousLinkType;
            if (previousLinkType == LinkType.WrappedChord)
            {
                if (string.IsNullOrWhiteSpace(block.Lyric))
                {
                    var previousBlock = line.Blocks[line.Blocks.Count - 1];
                    if (previousBlock.LinkType == LinkType.SnugWrappedChord)
                    {
                        previousBlock.LinkType = LinkType.Snug;
                    }
                    else
                    {
                        previousBlock.LinkType = LinkType.WrappedChordSnug;
                    }

                    block.LinkType = LinkType.Snug;
                }
                else
                {
                    block.LinkType = LinkType.WrappedChordSnug;
                }
                linkType = block.LinkType;
            }
            return linkType;
        }

        /// <summary>
        /// Gives the chord and measure note of a blank-lyric block the empty-chord padding; the
        /// block is changed in place and returned so calls can be chained.
        /// </summary>
        ChordProBlock FormatIfEmptyLyric(ChordProBlock block)
        {
            if (string.IsNullOrWhiteSpace(block.Lyric))
            {
                if (block.Chord != null)
                {
                    block.Chord.Padding = _emptyChordPadding;
                }

                if(block.MeasureNote != null)
                {
                    block.MeasureNote.Padding = _emptyChordPadding;
                }
            }
            return block;
        }
    }
}
