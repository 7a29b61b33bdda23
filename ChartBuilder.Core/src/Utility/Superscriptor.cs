/*
 * Splits a chord into ordered text parts, each flagged as superscripted or not, for display. Two
 * dictionaries keyed by part type hold include and exclude lists. Quality text is superscripted
 * only when it is in the include list, which starts with "sus" and "maj". Extension text is
 * superscripted unless it is in the exclude list, which starts empty. Include and Exclude move a
 * value from one list to the other and return the same instance, so calls can be chained before
 * generating parts.
 */
using System;
using System.Collections.Generic;
using Chordinator.Core.Domain;
using Chordinator.Parsing;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// One piece of rendered chord text plus whether it should be drawn as superscript.
    /// </summary>
    public struct ChordPart
    {
        public string Value { get; set; }
        public bool IsSuperscripted { get; set; }
    }

    public class Superscriptor : ISuperscriptor
    {
        /// <summary>
        /// Consulted only for Quality parts by ShouldSuperscript.
        /// </summary>
        private readonly Dictionary<ChordPartType, List<string>> _includes;
        /// <summary>
        /// Consulted only for Extension parts; empty by default, so every extension is
        /// superscripted until one is excluded.
        /// </summary>
        private readonly Dictionary<ChordPartType, List<string>> _excludes;
        public Superscriptor()
        {
            _includes = new Dictionary<ChordPartType, List<string>>
            {
                {ChordPartType.Quality, new List<string> {"sus", "maj"}}
            };

            _excludes = new Dictionary<ChordPartType, List<string>>
            {

            };
        }

        /// <summary>
        /// Removes the value from the include list for the type and adds it to the exclude list,
        /// returning this for chaining.
        /// </summary>
        public ISuperscriptor Exclude(string value, ChordPartType type)
        {
            return IncludeExclude(_excludes, _includes, value, type);
        }

        public ISuperscriptor Include(string value, ChordPartType type)
        {
            return IncludeExclude(_includes, _excludes, value, type);
        }

        /// <summary>
        /// Parts come out in the order root, parsed-quality extension, quality, chord extension,
        /// bass; blank fields are skipped and a null chord yields an empty list.
        /// </summary>
        public List<ChordPart> GenerateChordParts(Chord chord, ChordSystem chordSystem = ChordSystem.Chords)
        {
            var chordParts = new List<ChordPart>();

            if (chord == null)
            {
                return chordParts;
            }

            if (!string.IsNullOrWhiteSpace(chord.Root))
            {
                // For Chords and DoReMi a trailing accidental becomes its own superscripted part;
                // any other system keeps the root as one plain part.
                if (chordSystem == ChordSystem.Chords || chordSystem == ChordSystem.DoReMi)
                {
                    chordParts.AddRange(GetNoteParts(chord.Root));
                }
                else
                {
                    chordParts.Add(new ChordPart
                    {
                        Value = chord.Root,
                        IsSuperscripted = false
                    });
                }
            }

            if (!string.IsNullOrWhiteSpace(chord.Quality))
            {
                // ParseQuality separates an extension from the quality text, and that extension is
                // emitted before the quality part.
                var quality = ChordProParser.ParseQuality(chord.Quality);
                if (!string.IsNullOrEmpty(quality.Extension))
                {
                    chordParts.Add(new ChordPart
                    {
                        Value = quality.Extension,
                        IsSuperscripted = ShouldSuperscript(quality.Extension, ChordPartType.Extension)
                    });
                }

                chordParts.Add(new ChordPart
                {
                    Value = quality.Quality,
                    IsSuperscripted = ShouldSuperscript(quality.Quality, ChordPartType.Quality)
                });
            }

            if (!string.IsNullOrWhiteSpace(chord.Extension))
            {
                chordParts.Add(new ChordPart
                {
                    Value = chord.Extension,
                    IsSuperscripted = ShouldSuperscript(chord.Extension, ChordPartType.Extension)
                });
            }

            if (!string.IsNullOrWhiteSpace(chord.Bass))
            {
                if (chordSystem == ChordSystem.Chords || chordSystem == ChordSystem.DoReMi)
                {
                    // The "/" prefix goes on the plain letter part, so a bass of "Bb" becomes "/B"
                    // plain followed by "b" superscripted.
                    chordParts.AddRange(GetNoteParts(chord.Bass, "/"));
                }
                else
                {
                    chordParts.Add(new ChordPart
                    {
                        Value = "/" + chord.Bass,
                        IsSuperscripted = false
                    });
                }

            }

            return chordParts;
        }

        /// <summary>
        /// Splits a trailing "#" or lowercase "b" into a superscripted part, e.g. "F#" gives "F"
        /// plain and "#" superscripted, while "C" gives the single plain part "C".
        /// </summary>
        private static List<ChordPart> GetNoteParts(string chord, string notePrefix = "")
        {
            var chordParts = new List<ChordPart>();
            if (chord.EndsWith("#") || chord.EndsWith("b", StringComparison.Ordinal))
            {
                // we have to reparse this into an accidental superscript
                chordParts.Add(new ChordPart
                {
                    Value = notePrefix + chord.Substring(0, chord.Length - 1),
                    IsSuperscripted = false
                });

                chordParts.Add(new ChordPart
                {
                    Value = chord.Substring(chord.Length - 1),
                    IsSuperscripted = true
                });
            }
            else
            {
                chordParts.Add(new ChordPart
                {
                    Value = notePrefix + chord,
                    IsSuperscripted = false
                });
            }

            return chordParts;
        }

        /// <summary>
        /// With the default lists, a quality of "sus" returns true and "m" returns false; any
        /// extension returns true; every other part type returns false.
        /// </summary>
        private bool ShouldSuperscript(string value, ChordPartType type)
        {
            switch (type)
            {
                case ChordPartType.Quality:
                    return _includes.ContainsKey(type) && _includes[type].Contains(value);
                case ChordPartType.Extension:
                    return !_excludes.ContainsKey(type) || !_excludes[type].Contains(value);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Removing the value from the opposite dictionary first keeps it in at most one list per
        /// type; a missing list is created and a value already present is not added twice.
        /// </summary>
        private ISuperscriptor IncludeExclude(Dictionary<ChordPartType, List<string>> firstDictionary, Dictionary<ChordPartType, List<string>> secondDictionary, string value, ChordPartType type)
        {
            if (secondDictionary.ContainsKey(type) && secondDictionary[type].Contains(value))
            {
                secondDictionary[type].Remove(value);
            }

            if (!firstDictionary.ContainsKey(type))
            {
                firstDictionary[type] = new List<string> { value };
            }
            else if (!firstDictionary[type].Contains(value))
            {
                firstDictionary[type].Add(value);
            }

            return this;
        }
    }
}
