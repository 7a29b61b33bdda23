/*
 * Transposes note names and chords between keys, and converts them to solfège, scale-degree
 * numbers or Roman numerals. Two lazily built tables drive the work. Notes gives each spelling a
 * pitch index from 1 to 12. KeyTable gives each major key, and minor forms of the "1" and "I"
 * keys, a 17-slot spelling grid whose slots line up across keys. TransposeChord reduces minor and
 * section keys to major form, then sends root and bass through TransposeNote, or through the
 * number and numeral converters, which call TransposeNote with end key "1" or "I". Checked lookup
 * failures come back as the string "Error", which TransposeChord can raise as a
 * TransposingException when failOnError is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chordinator.Core.Domain;
using Chordinator.Parsing;
namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// Holds no state apart from the three cached tables below, and every public method reads those
    /// tables on each call.
    /// </summary>
    public static class Transposer
    {
        /// <summary>
        /// Backing store for KeyTable; null until the first access builds it with GetKeyTable.
        /// </summary>
        private static List<Key> _keyTable;
        /// <summary>
        /// Backing store for Notes, which holds every spelling with its pitch index; GetNotes fills
        /// it on first use.
        /// </summary>
        private static List<Note> _notes;
        /// <summary>
        /// Number of pitch classes: pitch indexes in Notes run from 1 to this value, and
        /// TransposeNote wraps shifted indexes back into that range.
        /// </summary>
        private const int SemiToneCount = 12;
        /// <summary>
        /// Backing store for DoReMiTable, which maps upper-case solfège syllables to letter names.
        /// </summary>
        private static Dictionary<string, string> _doReMiTable;

        /// <summary>
        /// Returns the spelling of noteToChange moved from startKey to endKey; each argument may be
        /// a letter name or a solfège syllable, and the keys may also be the degree keys "1" or
        /// "I". If the note's name occurs exactly once in the start key's grid, the result is the
        /// name in the same slot of the end key's grid. Otherwise the pitch index is shifted by the
        /// distance between the key roots, and a spelling is chosen for the end key. isBass skips
        /// the in-key check and always shifts. A key containing "m" is not in Notes and gives
        /// "Error", so callers pass relative majors.
        /// </summary>
        public static string TransposeNote(string noteToChange, string startKey, string endKey, bool isBass = false)
        {
            // Solfège input is converted to letters first, so "SOL#" becomes "G#"; for anything
            // else GetNoteFromDoReMi returns an empty string, and the original value is kept.
            var doReMiNotation = GetNoteFromDoReMi(noteToChange);
            noteToChange = doReMiNotation != "" ? doReMiNotation : noteToChange;
            var doReMiStartKey = GetNoteFromDoReMi(startKey);
            startKey = doReMiStartKey != "" ? doReMiStartKey : startKey;

            // A non-bass note must be spelled as in the start key's grid; a bass note skips this
            // check. Example: "E#" in C fails because C's grid has no E#.
            if (!IsValidInKey(noteToChange, startKey) && !isBass)
            {
                return "Error";
            }
            // The end key is converted only after the check; doReMiEndKey is kept so the result
            // can be turned back into solfège at the end.
            var doReMiEndKey = GetNoteFromDoReMi(endKey);
            endKey = doReMiEndKey != "" ? doReMiEndKey : endKey;

            // These lookups go through Notes, so every name must be in it: letter names, the
            // degree numbers with their flats, or the listed numerals. Any other name returns
            // "Error" below.
            var startKeyRoot = Notes.FirstOrDefault(n => n.Name == startKey);
            var endKeyRoot = Notes.FirstOrDefault(n => n.Name == endKey);

            var noteRootToChange = Notes.FirstOrDefault(n => n.Name == noteToChange);

            if (startKeyRoot == null || endKeyRoot == null || noteRootToChange == null)
            {
                return "Error";
            }

            // Only major grids are fetched; the minor "1" and "I" grids are never read by this
            // method.
            var startKeyMajor = KeyTable.Find(k => k.Name == startKey && !k.Minor);
            var endKeyMajor = KeyTable.Find(k => k.Name == endKey && !k.Minor);

            // Finds the note's slot in the start grid. A name that fills two slots, such as "D" at
            // slots 2 and 3 in C#, gives two matches and forces the shifting path.
            var noteInTable = startKeyMajor.Notes.Where(n => n.Name == noteToChange);
            Note searchedNote = null;

            // Slot mapping: in C, "E" sits in slot 7, and slot 7 of the "1" grid is "3", so E in C
            // becomes 3. When a slot of the end grid holds two names, Find returns the one listed
            // first; slot 7 in C# lists "F" before "E#".
            if (noteInTable.Count() == 1 && !isBass)
            {
                searchedNote = endKeyMajor.Notes.Find(n => n.Index == noteInTable.First().Index);
            }
            else
            {
                // Semitone distance between the two roots in Notes' pitch indexes, from -11 to 11.
                // Example: C (4) to F (9) gives 5.
                var indexChange = endKeyRoot.Index - startKeyRoot.Index;
                
                // Example: G (11) moved by 5 gives 16. The branch below wraps this to 4, so the
                // candidates are the spellings at index 4: C, B#, "b3" and "biii".
                var newIdx =  noteRootToChange.Index + indexChange;

                var searchedNotes =  new List<Note>();

                // Shifted values lie between -10 and 23. These branches fold them back into 1 to
                // 12: 0 maps to 12, and -3 maps to 9.
                if (newIdx > SemiToneCount)
                {
                    searchedNotes = Notes.Where(n => n.Index == newIdx - SemiToneCount).ToList();
                }
                else if (newIdx < 1)
                {
                    if (newIdx == 0)
                    {
                        searchedNotes = Notes.Where(n => n.Index == SemiToneCount).ToList();
                    }
                    else
                    {
                        searchedNotes = Notes.Where(n => n.Index == SemiToneCount + (newIdx)).ToList();
                    }
                }
                else
                {
                    searchedNotes = Notes.Where(n => n.Index == newIdx).ToList();  
                }

                // Degree targets: a non-bass candidate must appear in the end grid ("b3" does in
                // "1", "C" does not), while a bass takes the first candidate of the end root's
                // type. First throws if no candidate qualifies.
                if (endKeyRoot.Type == NoteType.Numbers || endKeyRoot.Type == NoteType.RomanNumerals)
                {
                    searchedNote = searchedNotes.Where(n => (!isBass && IsValidInKey(n.Name, endKey))
                        || (isBass && n.Type == endKeyRoot.Type)).First();
                }
                else
                {
                    // Letter targets drop the degree spellings and keep those valid in the end
                    // key, each paired with its slot in the end grid.
                    var notesOfSameScheme = searchedNotes.Where(n => n.Type!=NoteType.Numbers && n.Type != NoteType.RomanNumerals).ToList();

                    var correctNotes = new List<Tuple<Note,int>>();
                    
                    foreach (var note in notesOfSameScheme)
                    {
                        if (IsValidInKey(note.Name, endKey))
                        {
                            // IsValidInKey has just found this name in the end key's major grid,
                            // so Find returns an entry here.
                            correctNotes.Add(new Tuple<Note, int>(note, endKeyMajor.Notes.Find(n=>n.Name == note.Name).Index));
                        }
                    }

                    // When exactly one spelling is valid in the end key, it is taken directly.
                    if (correctNotes.Count() == 1)
                    {
                        searchedNote = correctNotes.OrderBy(n=>n.Item2).First().Item1;
                    }
                    else
                    {
                        // With no valid spelling, every candidate is considered, degree names
                        // included; with several, only the valid ones. The end root's name then
                        // picks the accidental side. At index 2, end key C has both A# and Bb in
                        // its grid and gets Bb, while D also has both and gets A#.
                        var correctNotes2 =  !correctNotes.Any() ? searchedNotes : correctNotes.Select(t => t.Item1);
                        // The end roots B#, E# and Fb appear in neither list, so for them no case
                        // matches and no spelling is chosen.
                        switch (endKeyRoot.Name)
                        {
                                case "Cb":
                                case "C":
                                case "Db":
                                case "Eb":
                                case "F":
                                case "Gb":
                                case "G":
                                case "Ab":
                                case "Bb":
                                    // Flat-side roots take a flat or natural spelling. Where keeps
                                    // Notes' order, so at index 2 the filter skips A# and returns
                                    // Bb.
                                    searchedNote = correctNotes2.Where(n => n.Type == NoteType.Flat || n.Type == NoteType.Natural).First();
                                    break;
                                case "C#":
                                case "D":
                                case "D#":
                                case "E":
                                case "F#":
                                case "G#":
                                case "A":
                                case "A#":
                                case "B":
                                    // Sharp-side roots take a sharp or natural spelling, so index
                                    // 2 yields A#, which Notes lists first.
                                    searchedNote = correctNotes2.Where(n => n.Type == NoteType.Sharp || n.Type == NoteType.Natural).First();
                                    break;
                        }
                    }
                }
            }

            // Answers in solfège only when the end key was given in solfège; the notation of the
            // input note does not matter.
            return doReMiEndKey != "" ? GetDoReMiFromNote(searchedNote.Name) : searchedNote.Name;
        }

        /// <summary>
        /// Strips every "m" and returns the RelativeMajor that Notes records for that name: "F#m"
        /// gives "A", "Am" gives "C". A name without "m" still returns a value ("C" gives "Eb"),
        /// degree names give null, and a name missing from Notes makes First throw.
        /// </summary>
        public static string GetRelativeMajor(string minorKey)
        {
           return Notes.Where(n => n.Name == minorKey.Replace("m", "")).First().RelativeMajor;
        }

        /// <summary>
        /// Returns a transformed copy of chord; a null chord gives null. Equal keys with the plain
        /// chord display return the copy untouched. A minor start key is reduced to its relative
        /// major and the root respelled to fit it, and a differing sectionKey routes through
        /// GetModulatedEndKey. The display type then picks letter, solfège, number or numeral
        /// output. Failures give a root or bass of "Error", or a TransposingException when
        /// failOnError is set.
        /// </summary>
        public static Chord TransposeChord(Chord chord, ChordSystem chordDisplayType, string startKey, string endKey, string sectionKey = null, bool failOnError = false)
        {
            Chord transposedChord;
            
            if (chord == null)
            {
                return null;
            }
            // Every later assignment to Root, Bass or Quality goes to transposedChord, not to
            // chord.
            transposedChord = chord.Clone();

            // Solfège, number and numeral displays need conversion even within one key, so only
            // the plain chord display with equal keys skips this block.
            if (startKey != endKey || chordDisplayType == ChordSystem.DoReMi || chordDisplayType == ChordSystem.Numbers || chordDisplayType == ChordSystem.Numerals)
            {
                // Replace drops "m" so that minor keys are found by their letter. startKeyNote is
                // only validated; endKeyNote also supplies the type used in the respelling step
                // below.
                var startKeyNote = Notes.FirstOrDefault(n => n.Name == startKey.Replace("m", ""));
                
                var endKeyNote = Notes.FirstOrDefault(n => n.Name == endKey.Replace("m", ""));
                
                var chordRoot = Notes.FirstOrDefault(n => n.Name == chord.Root);

                // Becomes true only in the minor-start branch below; the number and numeral
                // branches read it to switch to minor degree names.
                bool isMajor = false;

                if (startKeyNote == null || endKeyNote == null || chordRoot == null)
                {
                    if (failOnError)
                    {
                        throw new TransposingException(chord.Text, startKey, endKey);
                    }
                    // Without failOnError, a bad key or root yields a new chord whose Root is
                    // "Error", not the clone.
                    return new Chord("") { Root = "Error" };
                }


                // A section key that differs from the start key moves the section instead of the
                // song. The end key becomes the section key shifted by the song's interval, and
                // the section key, as its relative major if minor, becomes the start key. Example:
                // song C to D with section F gives end key G and start key F.
                if (sectionKey != null && sectionKey != startKey)
                {
                    // This must run before startKey is overwritten on the next line, because
                    // GetModulatedEndKey needs the song's own start key.
                    endKey = GetModulatedEndKey(startKey, endKey, sectionKey);
                    startKey = sectionKey.Contains("m") ? GetRelativeMajor(sectionKey) : sectionKey;
                }
                else
                {
                    // Minor start key: transposition works from the relative major, so "Am"
                    // becomes "C" and isMajor is set.
                    if (startKey.Contains("m"))
                    {
                        isMajor = true;
                        startKey = GetRelativeMajor(startKey);

                        // The root is respelled to a form listed in the relative major's grid,
                        // trying its own accidental type first. Example: in "Am", root "B#" (index
                        // 4) is tried as B#, which C's grid lacks, then as C, which it has, so the
                        // root becomes C.
                        var rootNote = Notes.FirstOrDefault(n => n.Name == transposedChord.Root);

                        var rootNoteIndex = rootNote != null ? rootNote.Index : -1;

                        Note noteInEndKey = null;

                        foreach (var note in Notes.Where(n=>n.Index == rootNoteIndex).OrderBy(n=>n.Type == rootNote.Type ? 0 : 1))
                        {
                            // The first enharmonic whose name is in the relative major's grid ends
                            // the loop.
                            noteInEndKey = KeyTable.First(k => k.Name == startKey && !k.Minor).Notes.FirstOrDefault(n => n.Name == note.Name);
                            
                            if (noteInEndKey != null)
                            {
                                break;
                            } 
                        }

                        // No spelling of the root fits the relative major's grid. The method
                        // returns at once with an "Error" root, and the failOnError check at the
                        // end is not reached on this path.
                        if (noteInEndKey == null)
                        {
                            transposedChord.Root = "Error";
                            return transposedChord;
                        }
                        transposedChord.Root = noteInEndKey.Name;
                    }
                    // The end key is reduced to its relative major only when it contains "m", so
                    // "Em" becomes "G" and "D" stays "D".
                    endKey = endKey.Contains("m") ? GetRelativeMajor(endKey) : endKey;
                }

                // Both keys are now free of "m", as TransposeNote and the converters require.
                switch (chordDisplayType)
                {
                    case ChordSystem.Chords:
                    case ChordSystem.DoReMi:

                        // Letters and solfège share this path. endKey was found in Notes, so it is
                        // not solfège, and TransposeNote answers in letters; solfège is produced
                        // only when Root is assigned.
                        var newRoot = TransposeNote(transposedChord.Root, startKey, endKey);
                        
                        
                        // Null when TransposeNote returned "Error" or another name absent from
                        // Notes.
                        var newRootNote = Notes.FirstOrDefault(n=>n.Name == newRoot);

                        // The Notes entry for the relative major of the original end key's letter;
                        // for "F#" this is A. Only the respelling below uses it, as a preference.
                        var relativeMajor = Notes.First(m => m.Name == GetRelativeMajor(endKeyNote.Name));

                        // The types differ, for example, when a minor end key's relative major has
                        // another accidental type: "F#m" (sharp) becomes A (natural). The new root
                        // is then respelled among its enharmonics: a natural first; then, for a
                        // minor start key, the relative major's type; then the original end key's
                        // type; otherwise the first listed.
                        if (endKeyNote.Type != Notes.First(n => n.Name == endKey).Type)
                        {
                            var newRootIndex = newRootNote != null ? newRootNote.Index : -1;

                            var correctNote = Notes.Where(n => n.Index == newRootIndex);

                            // Example: start C, end "F#m", new root at index 2. There is no
                            // natural and the start is major, so F#'s sharp type picks A# over Bb.
                            if (correctNote.Any(n => n.Type == NoteType.Natural))
                            {
                                newRoot = correctNote.First(n =>n.Type == NoteType.Natural).Name;
                            }
                            else if (isMajor && correctNote.Any(n => n.Type == relativeMajor.Type))
                            {
                                newRoot = correctNote.First(n => n.Type == relativeMajor.Type).Name;
                            }
                            else if (correctNote.Any(n => n.Type == endKeyNote.Type))
                            {
                                newRoot = correctNote.First(n => n.Type == endKeyNote.Type).Name;
                            }
                            else
                            {
                                // Last resort: the first spelling at that index in Notes' order,
                                // for example A# before Bb.
                                newRoot = correctNote.First().Name;
                            }
                        }

                        // A result missing from Notes sets the root to "Error"; otherwise the
                        // respelled name is stored, in solfège when that display is chosen.
                        if (newRootNote == null)
                        {
                            transposedChord.Root = "Error";
                        }
                        else
                        {
                            transposedChord.Root = chordDisplayType == ChordSystem.DoReMi ? GetDoReMiFromNote(newRoot) : newRoot;
                        }
                        // The bass goes through bass mode, so any spelling is accepted and the
                        // index shift decides. An "Error" result is kept as it is, because
                        // GetDoReMiFromNote would turn its leading E into MI.
                        if (!string.IsNullOrEmpty(transposedChord.Bass))
                        {
                            var transposedBass = TransposeNote(transposedChord.Bass, startKey, endKey, true);
                            transposedChord.Bass = chordDisplayType == ChordSystem.DoReMi && transposedBass != "Error"
                                ? GetDoReMiFromNote(transposedBass)
                                : transposedBass;
                        }
                        break;
                    // Numbers: root and bass become degrees of the major start key. For a minor
                    // start key they are renamed from the minor tonic, so "6", the relative
                    // minor's root, becomes "1".
                    case ChordSystem.Numbers:
                        // ConvertChordToNumber changes transposedChord in place and returns it;
                        // endKey plays no part in degree output.
                        transposedChord = ConvertChordToNumber(transposedChord, startKey);
                        if (isMajor)
                        {
                            transposedChord.Root = TransposeNumberToMinor(transposedChord.Root);
                            // TransposeNumberToMinor turns an empty or null bass into null.
                            transposedChord.Bass = TransposeNumberToMinor(transposedChord.Bass);
                        }
                        break;
                    case ChordSystem.Numerals:
                        // Quality is read before conversion because ConvertChordToNumeral clears
                        // "m" and replaces aug and dim with symbols, while the minor renaming
                        // below needs the original value.
                        var quality = transposedChord.Quality;
                        transposedChord = ConvertChordToNumeral(transposedChord, startKey);
                        if (isMajor)
                        {
                            // Example: in "Am", the chord A minor becomes "vi" and then "i", lower
                            // case because its quality is "m".
                            transposedChord.Root = TransposeNumeralToMinor(transposedChord.Root, quality);
                            // The bass is recased with the chord's quality as well, so a minor
                            // chord gets a lower-case bass numeral.
                            transposedChord.Bass = TransposeNumeralToMinor(transposedChord.Bass, quality);
                        }
                        break;
                }
                // Checked after every display branch. The exception reports the keys as they stand
                // now, after relative-major and section-key conversion.
                if (failOnError)
                {
                    if (transposedChord.Root == "Error" || transposedChord.Bass == "Error")
                    {
                        throw new TransposingException(chord.Text, startKey, endKey);
                    }
                }
            }
            return transposedChord;
        }

        /// <summary>
        /// Renames a degree of the major "1" grid to the degree in the same slot of the minor "1"
        /// grid: "1" becomes "3", "4" becomes "6" and "5" becomes "7". The name must match the
        /// major grid exactly, or First throws.
        /// </summary>
        private static string TransposeNumberToMinor(string chord)
        {
            if (string.IsNullOrEmpty(chord))
            {
                return null;
            }

            // The exact-name lookup gives the slot; for example "b7" is slot 15, whose minor name
            // is "b2".
            var chordInfo = KeyTable.First(k => k.Name == "1" && !k.Minor).Notes.First(n => n.Name == chord);

            return KeyTable.First(k => k.Name == "1" && k.Minor).Notes.First(n=>n.Index == chordInfo.Index).Name;
        }

        /// <summary>
        /// Numeral counterpart of TransposeNumberToMinor. The lookup ignores case because
        /// ConvertChordToNumeral has already recased the numeral. The minor name is then recased
        /// from quality: "m" lower-cases it, aug and dim keep the table's case, and anything else
        /// upper-cases it with a lower-case flat sign. Example: "V" with quality "" is slot 11,
        /// giving minor "VII".
        /// </summary>
        private static string TransposeNumeralToMinor(string chord, string quality)
        {
            if (string.IsNullOrEmpty(chord))
            {
                return null;
            }
            var chordInfo = KeyTable.First(k => k.Name == "I" && !k.Minor).Notes.First(n => n.Name.Equals(chord, StringComparison.OrdinalIgnoreCase));

            var finalChord = KeyTable.First(k => k.Name == "I" && k.Minor).Notes.First(n => n.Index == chordInfo.Index).Name;

            switch (quality)
            {
                case "m":
                    finalChord = finalChord.ToLower();
                    break;
                case "aug":
                case "dim":
                    break;
                default:
                    // Upper-casing turns a flat prefix "b" into "B", and Replace restores it:
                    // "biii" becomes "BIII", then "bIII".
                    finalChord = finalChord.ToUpper().Replace("B", "b");
                    break;
            }

            return finalChord;
        }

        /// <summary>
        /// Converts root and bass to Roman numerals of startKey and encodes the quality in the
        /// numeral's case or in a symbol. It modifies and returns the chord it is given.
        /// </summary>
        private static Chord ConvertChordToNumeral(Chord transposedChord, string startKey)
        {
            transposedChord.Root = TransposeNoteToNumeral(transposedChord.Root, startKey);
            // Minor chords become lower-case numerals with no quality text. Aug and dim keep the
            // table's case and get "+" or "°". Any other quality, including none, upper-cases the
            // numeral and keeps its text. Examples in C: E minor gives "iii", G gives "V", and a
            // root at slot 12 gives "bVI".
            switch (Convert.ToString(transposedChord.Quality))
            {
                case "m":
                    transposedChord.Root = transposedChord.Root.ToLower();
                    transposedChord.Quality = "";
                    break;
                case "aug":
                    transposedChord.Quality = "+";
                    break;
                case "dim":
                    transposedChord.Quality = "°";
                    break;
                default:
                    transposedChord.Root = transposedChord.Root.ToUpper().Replace("B", "b");
                    break;
            }
            if (!string.IsNullOrEmpty(transposedChord.Bass))
            {
                // Bass numerals are converted in bass mode and keep the table's case.
                transposedChord.Bass = TransposeNoteToNumeral(transposedChord.Bass, startKey, true);
            }
            return transposedChord;
        }

        /// <summary>
        /// Number output needs no case handling: root and bass are replaced by degrees of startKey,
        /// the bass in bass mode. The chord passed in is modified and returned.
        /// </summary>
        private static Chord ConvertChordToNumber(Chord transposedChord, string startKey)
        {
            transposedChord.Root = TransposeNoteToNumber(transposedChord.Root, startKey);
            if (!string.IsNullOrEmpty(transposedChord.Bass))
            {
                transposedChord.Bass = TransposeNoteToNumber(transposedChord.Bass, startKey, true);
            }
            return transposedChord;
        }

        /// <summary>
        /// Finds the key a section lands in: the section key, as a major letter, is moved by the
        /// interval from startKey to endKey. A minor start key reduces both song keys to relative
        /// majors, so "Am" to "Bm" becomes C to D. Bass mode lets the section key be any spelling,
        /// not only one from the start key's grid.
        /// </summary>
        private static string GetModulatedEndKey(string startKey, string endKey, string modulatedStartKey)
        {
            if (modulatedStartKey.Contains("m"))
            {
                modulatedStartKey = GetRelativeMajor(modulatedStartKey);
            }
            if (startKey.Contains("m"))
            {
                startKey = GetRelativeMajor(startKey);
                endKey = GetRelativeMajor(endKey);
            }
            return TransposeNote(modulatedStartKey, startKey, endKey, true);
        }

        /// <summary>
        /// Degree number of a note in key, found by transposing to the "1" grid. "E" in C gives
        /// "3". "F" in D, whose grid lists F twice, goes through the index shift and gives "b3".
        /// </summary>
        public static string TransposeNoteToNumber(string noteToChange, string key, bool isBass = false)
        {
            return TransposeNote(noteToChange, key, "1", isBass);
        }

        /// <summary>
        /// Roman-numeral degree found by transposing to the "I" grid; "A" in C gives "vi". Names
        /// keep the table's case until a caller recases them.
        /// </summary>
        public static string TransposeNoteToNumeral(string noteToChange, string key, bool isBass = false)
        {
            return TransposeNote(noteToChange, key, "I", isBass);
        }

        /// <summary>
        /// Solfège syllables in upper case with their letter names. The dictionary uses its default
        /// case-sensitive comparer, so lower- or mixed-case syllables are not recognised.
        /// </summary>
        private static Dictionary<string, string> GetDoReMiTable()
        {
            return new Dictionary<string, string>
            {
                {"DO", "C"},
                {"RE", "D"},
                {"MI", "E"},
                {"FA", "F"},
                {"SOL", "G"},
                {"LA", "A"},
                {"SI", "B"},
            };
        }

        /// <summary>
        /// Every spelling with its pitch index, from A = 1 to G#/Ab = 12; enharmonic spellings
        /// share an index. Degree numbers and numerals use the same 1 to 12 scale with "1" and "I"
        /// at index 1, so root distances work for degree keys too. RelativeMajor is set only on
        /// letter entries. Several methods take the first match, so this list order decides ties,
        /// for example A# before Bb.
        /// </summary>
        private static List<Note> GetNotes()
        {
            return new List<Note>
            {
                new Note{Index = 1, Name="A", Type = NoteType.Natural, RelativeMajor="C"},
                new Note{Index = 2, Name="A#", Type = NoteType.Sharp, RelativeMajor="C#"},
                new Note{Index = 2, Name="Bb", Type = NoteType.Flat, RelativeMajor="Db"},
                new Note{Index = 3, Name="B", Type = NoteType.Natural, RelativeMajor="D"},
                new Note{Index = 3, Name="Cb", Type = NoteType.Flat, RelativeMajor="D"},
                new Note{Index = 4, Name="C", Type = NoteType.Natural, RelativeMajor="Eb"},
                new Note{Index = 4, Name="B#", Type = NoteType.Sharp, RelativeMajor="D#"},
                new Note{Index = 5, Name="C#", Type = NoteType.Sharp, RelativeMajor="E"},
                new Note{Index = 5, Name="Db", Type = NoteType.Flat, RelativeMajor="E"},
                new Note{Index = 6, Name="D", Type = NoteType.Natural, RelativeMajor="F"},
                new Note{Index = 7, Name="D#", Type = NoteType.Sharp, RelativeMajor="F#"},
                new Note{Index = 7, Name="Eb", Type = NoteType.Flat, RelativeMajor="Gb"},
                new Note{Index = 8, Name="E", Type = NoteType.Natural, RelativeMajor="G"},
                new Note{Index = 8, Name="Fb", Type = NoteType.Flat, RelativeMajor="G"},
                new Note{Index = 9, Name="F", Type = NoteType.Natural, RelativeMajor="Ab"},
                new Note{Index = 9, Name="E#", Type = NoteType.Sharp, RelativeMajor="G#"},
                new Note{Index = 10, Name="F#", Type = NoteType.Sharp, RelativeMajor="A"},
                new Note{Index = 10, Name="Gb", Type = NoteType.Flat, RelativeMajor="A"},
                new Note{Index = 11, Name="G", Type = NoteType.Natural, RelativeMajor="Bb"},
                new Note{Index = SemiToneCount, Name="G#", Type = NoteType.Sharp, RelativeMajor="B"},
                new Note{Index = SemiToneCount, Name="Ab", Type = NoteType.Flat, RelativeMajor="Cb"},

                new Note{Index = 1, Name="1", Type = NoteType.Numbers},
                new Note{Index = 2, Name="b2", Type = NoteType.Numbers},
                new Note{Index = 3, Name="2", Type = NoteType.Numbers},
                new Note{Index = 4, Name="b3", Type = NoteType.Numbers},
                new Note{Index = 5, Name="3", Type = NoteType.Numbers},
                new Note{Index = 6, Name="4", Type = NoteType.Numbers},
                new Note{Index = 7, Name="b5", Type = NoteType.Numbers},
                new Note{Index = 8, Name="5", Type = NoteType.Numbers},
                new Note{Index = 9, Name="b6", Type = NoteType.Numbers},
                new Note{Index = 10, Name="6", Type = NoteType.Numbers},
                new Note{Index = 11, Name="b7", Type = NoteType.Numbers},
                new Note{Index = SemiToneCount, Name="7", Type = NoteType.Numbers},

                new Note{Index = 1, Name="I", Type = NoteType.RomanNumerals},
                new Note{Index = 2, Name="bii", Type = NoteType.RomanNumerals},
                new Note{Index = 3, Name="ii", Type = NoteType.RomanNumerals},
                new Note{Index = 4, Name="biii", Type = NoteType.RomanNumerals},
                new Note{Index = 5, Name="iii", Type = NoteType.RomanNumerals},
                new Note{Index = 6, Name="IV", Type = NoteType.RomanNumerals},
                new Note{Index = 7, Name="bV", Type = NoteType.RomanNumerals},
                new Note{Index = 8, Name="V", Type = NoteType.RomanNumerals},
                new Note{Index = 9, Name="bvi", Type = NoteType.RomanNumerals},
                new Note{Index = 10, Name="vi", Type = NoteType.RomanNumerals},
                new Note{Index = 11, Name="bvii", Type = NoteType.RomanNumerals},
                new Note{Index = SemiToneCount, Name="vii", Type = NoteType.RomanNumerals}
            };
        }

        /// <summary>
        /// Built on first access and kept for the life of the process; every grid lookup goes
        /// through this property.
        /// </summary>
        private static List<Key> KeyTable { get { return _keyTable ?? (_keyTable = GetKeyTable()); } }

        /// <summary>
        /// Same lazy pattern for the pitch list; spelling choices that take the first match depend
        /// on the order set in GetNotes.
        /// </summary>
        private static List<Note> Notes { get { return _notes ?? (_notes = GetNotes()); } }

        /// <summary>
        /// Lazily built solfège map, shared by both conversion directions.
        /// </summary>
        private static Dictionary<string, string> DoReMiTable
        {
            get { return _doReMiTable ?? (_doReMiTable = GetDoReMiTable()); }
        }

        /// <summary>
        /// Turns a letter name into solfège by a reverse lookup of its first character, then
        /// appends the rest: "F#" gives "FA#" and "Bb" gives "SIb". A first character with no
        /// syllable, such as the "3" of a degree, gives "Error".
        /// </summary>
        public static string GetDoReMiFromNote(string noteName)
        {
            // Reverse lookup by value: the first entry whose letter equals the note's first
            // character supplies the syllable.
            var key = DoReMiTable.FirstOrDefault(x => x.Value == noteName.Substring(0, 1)).Key;
            if (String.IsNullOrEmpty(key))
            {
                return "Error";
            }
            if (noteName.Length > 1)
            {
                // Everything after the first character, normally an accidental, is appended
                // unchanged.
                key += noteName.Substring(1);
            }
            return key;
        }

        /// <summary>
        /// Turns a solfège name into letters, or returns an empty string when the input is not
        /// solfège. Every "b" and "#" is stripped to find the syllable, and letter names such as
        /// "Bb" strip to "B", which is not a syllable.
        /// </summary>
        private static string GetNoteFromDoReMi(string doReMi)
        {
            var doReMiWithoutAccident = doReMi.Replace("b", "").Replace("#", "");
            var result = DoReMiTable.ContainsKey(doReMiWithoutAccident) ? DoReMiTable[doReMiWithoutAccident] : "";
            if (result != "")
            {
                // Removing the syllable leaves the accidentals, so "SIb" leaves "b" and gives
                // "Bb", and "SOL#" gives "G#".
                result += doReMi.Replace(doReMiWithoutAccident, "");
            }
            return result;
        }

        /// <summary>
        /// In a major key, the note must be spelled exactly as in that key's grid. A key containing
        /// "m" is first reduced to its relative major, and the note passes if any enharmonic at its
        /// pitch index is in that grid, so spelling does not matter. Example: "E#" fails in C but
        /// passes in "Am", because F is in C's grid.
        /// </summary>
        public static bool IsValidInKey(string noteToCheck, string key)
        {
            var result = false;
            if (key.Contains("m"))
            {
                key = GetRelativeMajor(key);
                var note = Notes.FirstOrDefault(n => n.Name == noteToCheck);
                // An unknown name gives index -1, which matches no entry, so the result is false.
                var noteIndex = note != null ? note.Index : -1;

                // Every enharmonic at the index is checked against the relative major's grid, so
                // "A#" and "Bb" both pass in "Am".
                result = Notes.Where(n => n.Index == noteIndex).Any(item => KeyTable.First(k => k.Name == key && !k.Minor).Notes.Any(n=>n.Name == item.Name));
            }
            else
            {
                // Only major grids are searched; for the degree keys "1" and "I" this checks the
                // major degree names.
                result = KeyTable.Any(k => k.Name == key && k.Notes.Any(n => n.Name == noteToCheck) && !k.Minor);
            }
            return result;
        }

        /// <summary>
        /// Builds one 17-slot grid for each major letter key and for the "1" and "I" degree keys,
        /// plus minor grids for "1" and "I". Slots line up across grids by degree, as the "1" grid
        /// spells out: root, sharp root, flat second, second, flat third, sharp second, third,
        /// fourth, flat fifth, sharp fourth, fifth, flat sixth, sharp fifth, sixth, flat seventh,
        /// sharp sixth, seventh. TransposeNote maps notes by slot, so each slot must keep this
        /// meaning in every grid. No grid exists for B#, E# or Fb.
        /// </summary>
        private static List<Key> GetKeyTable()
        {
            var result = new List<Key>();
            Key key;
            // In C every name occurs once, so every note of this grid maps by slot. Cb, B#, Fb and
            // E# are absent, so IsValidInKey rejects them in C.
            key = new Key { Name = "C", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "B", Type = NoteType.Natural});
            result.Add(key);

            // Slots 2 and 3 both hold "D", and the same repeat occurs for E, G, A and B. Those
            // notes therefore take TransposeNote's index-shift path. Slots 7 and 17 each list a
            // natural before a sharp (F and E#, C and B#), so Find returns the natural.
            key = new Key { Name = "C#", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 2, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "E#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 9, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "B#", Type = NoteType.Sharp});
            result.Add(key);

            // The same pattern as C#: D, E, G, A and B each fill two slots, and the extra
            // spellings Fb and Cb share slots 5 and 15.
            key = new Key { Name = "Db", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 5, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 15, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "C", Type = NoteType.Natural});
            result.Add(key);

            // In D only F (slots 5 and 6) and C (slots 15 and 16) repeat; every other name appears
            // once.
            key = new Key { Name = "D", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "C#", Type = NoteType.Sharp});
            result.Add(key);

            key = new Key { Name = "D#", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 2, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "E#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 9, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "B#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "D", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "Eb", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "D", Type = NoteType.Natural});
            result.Add(key);

            // In E, F, G, C and D each fill two slots; every other name appears once.
            key = new Key { Name = "E", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "D#", Type = NoteType.Sharp});
            result.Add(key);

            key = new Key { Name = "F", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "E", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "F#", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 2, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "E#", Type = NoteType.Sharp});
            result.Add(key);

            key = new Key { Name = "Gb", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 5, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 8, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 15, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "F", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "G", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 15, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "F#", Type = NoteType.Sharp});
            result.Add(key);

            key = new Key { Name = "G#", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 2, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "B#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 9, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "E#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "G", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "Ab", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 5, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "G", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "A", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "G#", Type = NoteType.Sharp});
            result.Add(key);

            key = new Key { Name = "A#", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "A#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 2, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "B#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 9, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "E#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "A", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "Bb", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Bb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "A", Type = NoteType.Natural});
            result.Add(key);

            key = new Key { Name = "B", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "B", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "C#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 5, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "D#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 8, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "F#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "G#", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 15, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "A#", Type = NoteType.Sharp});
            result.Add(key);

            // Cb is the last letter grid; the degree grids follow.
            key = new Key { Name = "Cb", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "Cb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 2, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 3, Name = "C", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 4, Name = "Db", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 5, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 6, Name = "D", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 7, Name = "Eb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 8, Name = "E", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "Fb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 9, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 10, Name = "F", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 11, Name = "Gb", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 13, Name = "G", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 14, Name = "Ab", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 15, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 16, Name = "A", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 17, Name = "Bb", Type = NoteType.Flat});
            result.Add(key);

            
            // Degree grid for number output. Its entries carry Natural, Sharp and Flat types,
            // while the "1" entry in Notes has type Numbers, which is the type TransposeNote tests
            // on the end root.
            key = new Key { Name = "1", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "1", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "#1", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "b2", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "2", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "b3", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "#2", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "3", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "4", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "b5", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "#4", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "5", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "b6", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "#5", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "6", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "b7", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "#6", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "7", Type = NoteType.Natural});
            result.Add(key);

            // Numeral grid with the same slot layout. Case follows the table, upper for I, IV and
            // V and lower for the others, until ConvertChordToNumeral recases it.
            key = new Key { Name = "I", Minor = false, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "I", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "#i", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "bii", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "ii", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "biii", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "#ii", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "iii", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "IV", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "bV", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "#IV", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "V", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "bvi", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "#V", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "vi", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "bvii", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "#vi", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "vii", Type = NoteType.Natural});

            result.Add(key);

            // Minor degree names: each slot holds the degree that the major slot has when counted
            // from the relative minor's tonic. Slot 14, the major sixth, is "1"; slot 1, the major
            // tonic, is "3". Only TransposeNumberToMinor reads this grid, since every other lookup
            // filters for major grids.
            key = new Key { Name = "1", Minor = true, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "3", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "#3", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "b4", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "4", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "b5", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "#4", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "5", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "6", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "b7", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "#6", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "7", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "b1", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "#7", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "1", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "b2", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "#1", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "2", Type = NoteType.Natural});
            result.Add(key);

            // Numeral version of the minor grid, read by TransposeNumeralToMinor: slot 14 is "i"
            // and slot 1 is "III".
            key = new Key { Name = "I", Minor = true, Notes = new List<Note>() };
            key.Notes.Add(new Note{Index = 1, Name = "III", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 2, Name = "#III", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 3, Name = "biv", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 4, Name = "iv", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 5, Name = "bV", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 6, Name = "#iv", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 7, Name = "V", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 8, Name = "VI", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 9, Name = "bVII", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 10, Name = "#VI", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 11, Name = "VII", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = SemiToneCount, Name = "bI", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 13, Name = "#VII", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 14, Name = "i", Type = NoteType.Natural});
            key.Notes.Add(new Note{Index = 15, Name = "bii", Type = NoteType.Flat});
            key.Notes.Add(new Note{Index = 16, Name = "#i", Type = NoteType.Sharp});
            key.Notes.Add(new Note{Index = 17, Name = "ii", Type = NoteType.Natural});
            result.Add(key);

            return result;
        }

        /// <summary>
        /// Natural, Flat and Sharp record a spelling's accidental and steer spelling choices.
        /// Numbers and RomanNumerals mark the degree entries in Notes, which TransposeNote selects
        /// or excludes by this value.
        /// </summary>
        internal enum NoteType
        {
            Natural = 0,
            Flat = 1,
            Sharp = 2,
            Numbers = 3,
            RomanNumerals = 4
        };

        /// <summary>
        /// Index is the pitch index 1 to 12 for Notes entries and the slot 1 to 17 for KeyTable
        /// entries. RelativeMajor is set only on letter entries in Notes.
        /// </summary>
        internal class Note
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public NoteType Type { get; set; }
            public string RelativeMajor { get; set; }
        }

        /// <summary>
        /// Minor is true only for the two degree grids read by the minor converters; all letter
        /// grids are major.
        /// </summary>
        class Key
        {
            public string Name { get; set; }
            public bool Minor { get; set; }
            internal List<Note> Notes { get; set; }
        }
    }
}
