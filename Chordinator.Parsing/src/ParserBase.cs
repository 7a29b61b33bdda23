/*
 * Shared base for the ChordPro and coda parsers. It holds the parser mode, turns a chord string
 * into a Chord by regex and builds the exception that reports a bad line. Every regex here is
 * bounded by a timeout of TimeoutSeconds.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Chordinator.Core;
using Chordinator.Core.Domain;
using System.Collections.Concurrent;

namespace Chordinator.Parsing
{
    public abstract class ParserBase
    {
        internal const int TimeoutSeconds = 10;

        /// <summary>
        /// Root is a letter A–G with optional accidentals, followed by optional Quality and
        /// Extension parts and a slash bass. Root is required, so every match is at least one
        /// character long.
        /// </summary>
        static readonly Regex _chordProRegex = new Regex(@"(?<Root>[A-G]([b#]?)(\1{0,1}))(?<Quality>(5?)[Mm]aj|[Mm]aj|[Mm]|aug|dim|sus)?(?<Extension>[b#]?\s?\d(\/\d)?|add\d*|sus\d*|no3|maj7|[Mm](aj9(\/11|\/13)?|aj7|aj11(\/13)?|aj13))*(?<Bass>\/[A-G]([b#]{0,1})(\3?))*", RegexOptions.Compiled, TimeSpan.FromSeconds(TimeoutSeconds));

        public ParserMode Mode { get; set; }

        public ParserBase(ParserMode mode = ParserMode.Strict)
        {
            Mode = mode;
        }

        /// <summary>
        /// Fills Root, Quality, Extension and Bass when the string holds exactly one regex match;
        /// two chord-like runs, as in 'CG', or none make the chord invalid. Strict mode turns an
        /// invalid chord into null, which the parsers report as a malformed line, while Relaxed
        /// mode returns it with IsValid false. Regex timeouts become a plain Exception.
        /// </summary>
        public Chord ParseChord(string chordString)
        {
            var chord = new Chord(chordString);
            try
            {
                var matches = _chordProRegex.Matches(chordString);

                if (matches.Count == 1 && matches[0].Success)
                {
                    var extension = "";
                    if(matches[0].Groups["Extension"].Captures.Count > 0)
                    {
                        var qualityCaptures = matches[0].Groups["Quality"].Captures;
                        var isMinorChord = qualityCaptures != null && qualityCaptures.Count > 0 ? qualityCaptures.Cast<Capture>().Any(c => c.Value == "m") : false;
                        // Extension captures are joined in order, but a capture of exactly 'maj7'
                        // is kept only when the Quality is 'm'.
                        foreach(var extensionCapture in matches[0].Groups["Extension"].Captures)
                        {
                            if(extensionCapture.ToString() != "maj7" || (extensionCapture.ToString() == "maj7" & isMinorChord))
                            {
                                extension += extensionCapture;
                            }
                        }
                    }
                    chord.Root = matches[0].Groups["Root"].Value;
                    chord.Quality = matches[0].Groups["Quality"].Value;
                    chord.Extension = extension;
                    // The slash is dropped, so 'C/G' gets Bass 'G'.
                    chord.Bass = matches[0].Groups["Bass"].Value.Replace("/", string.Empty);

                    if(chord.Text == chordString)
                    {
                        chord.Extension = chord.Extension.Trim();
                    }
                    
                    chord.IsValid = true;
                }
                else
                {
                    chord.IsValid = false;
                }
            }
            catch (RegexMatchTimeoutException e)
            {
                throw new Exception("Unable to parse Chord: " + chordString + ". " + e.Message + ".");
            }

            if (!chord.IsValid && Mode == ParserMode.Strict)
            {
                chord = null;
            }

            return chord;
        }

        protected MalformedChordProException BuildException(long lineNumber, string chordProString, UnexpectedCharacterException unexpectedCharacterException = null)
        {
            // lineNumber counts from 1 against the same text the parser tokenized, split on CRLF
            // or LF.
            var lines = chordProString.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var lineText = lines[lineNumber - 1];
            return new MalformedChordProException(lineNumber, lineText, unexpectedCharacterException);
        }
    }
}
