/*
 * Parses a compact rhythm notation into CodaLine objects, each holding CodaMeasure groups of
 * notes. Outside brackets, ordinary characters become single notes, '|' ends the current measure
 * and '*' marks the next token as a triplet note. A bracketed chord is held until the next note,
 * which carries it. A held chord that meets a bar, another bracket or the end of input becomes a
 * note of its own with no text. CodaTokenizer rejects spaces.
 */
using System;
using System.Collections.Generic;
using Chordinator.Core;
using Chordinator.Core.Domain;

namespace Chordinator.Parsing
{
    public class CodaParser : ParserBase
    {
        public CodaParser(ParserMode mode = ParserMode.Strict)
            : base(mode)
        {

        }

        public List<CodaLine> Parse(string coda)
        {
            long lineNumber = 1;
            var lines = new List<CodaLine>();
            var currentLine = new CodaLine { LineNumber = lineNumber++ };
            // The open measure; null means the next note, chord or triplet starts a new one.
            CodaMeasure currentMeasure = null;
            // Chord read from brackets but not yet attached to a note.
            Chord currentChord = null;

            if (string.IsNullOrWhiteSpace(coda))
            {
                return lines;
            }

            var tokenizer = new CodaTokenizer(coda.ToCharArray());
            // Remembered so that a chord still held at the end can be placed at the final token's
            // position.
            Token lastToken = null;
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
                    lastToken = token;

                    switch (token.Type)
                    {
                        // A bar places any held chord as a textless note, in a new measure if none
                        // is open, then closes the measure, so consecutive bars add no empty
                        // measures. '[C]ab|[G]|' gives one measure with notes a (carrying C) and
                        // b, then a measure holding only G at the second bar's position.
                        case TokenType.Bar:
                            if (currentChord != null)
                            {
                                if (currentMeasure == null)
                                {
                                    currentMeasure = new CodaMeasure();
                                    currentLine.Measures.Add(currentMeasure);
                                }
                                currentMeasure.AddNote(token.Position, null, currentChord, false);
                                currentChord = null;
                            }
                            currentMeasure = null;
                            break;
                        // An opening bracket opens a measure if needed and first places any chord
                        // still held from an earlier bracket, so two chords in a row become
                        // separate notes.
                        case TokenType.SquareBracketLeft:
                            if (currentMeasure == null)
                            {
                                currentMeasure = new CodaMeasure();
                                currentLine.Measures.Add(currentMeasure);
                            }
                            if (currentChord != null)
                            {
                                currentMeasure.AddNote(token.Position, null, currentChord, false);
                                currentChord = null;
                            }

                            // The token after '[' is taken as the chord text without checking its
                            // type.
                            var secondToken = tokenizer.ParseToken();
                            var chordText = secondToken.GetString(tokenizer.Data);
                            var chord = ParseChord(chordText);
                            if (chord == null)
                            {
                                throw BuildException(currentLine.LineNumber, coda);
                            }

                            secondToken = tokenizer.ParseToken();
                            if(secondToken.Type != TokenType.SquareBracketRight)
                            {
                                throw BuildException(currentLine.LineNumber, coda);
                            }
                            currentChord = chord;
                            break;
                        case TokenType.NewLine:
                            // A line is kept only if it has a measure; the measure is closed so
                            // the next line starts fresh.
                            if (currentLine.Measures.Count > 0)
                            {
                                lines.Add(currentLine);
                            }
                            currentLine = new CodaLine { LineNumber = lineNumber++ };
                            currentMeasure = null;
                            break;
                        // The token after '*' becomes a triplet note and takes the held chord, if
                        // any.
                        case TokenType.Triplet:
                            if (currentMeasure == null)
                            {
                                currentMeasure = new CodaMeasure();
                                currentLine.Measures.Add(currentMeasure);
                            }

                            var tripletNote = tokenizer.ParseToken();
                            currentMeasure.AddNote(tripletNote.Position, tripletNote.GetString(tokenizer.Data), currentChord, true);
                            currentChord = null;
                            break;
                        // Any other token, normally a one-character note, is added with the held
                        // chord, which is then cleared.
                        default:
                            if (currentMeasure == null)
                            {
                                currentMeasure = new CodaMeasure();
                                currentLine.Measures.Add(currentMeasure);
                            }
                            currentMeasure.AddNote(token.Position, token.GetString(tokenizer.Data), currentChord, false);
                            currentChord = null;
                            break;
                    }
                }
                catch (UnexpectedCharacterException e)
                {
                    throw BuildException(currentLine.LineNumber, coda, e);
                }
            }

            // Input that ends on a chord places it as a textless note at the final token's
            // position.
            if (currentChord != null)
            {
                if (currentMeasure == null)
                {
                    currentMeasure = new CodaMeasure();
                    currentLine.Measures.Add(currentMeasure);
                }
                currentMeasure.AddNote(lastToken.Position, null, currentChord, false);
                currentChord = null;
            }

            if (currentLine.Measures.Count > 0)
            {
                lines.Add(currentLine);
            }
            return lines;
        }
    }
}
