/*
 * Keeps a song section's name, colours, repeat settings, key and chord lines as a bindable object.
 * Every setter skips unchanged values and otherwise raises PropertyChanged through
 * OnPropertyChanged. CopyTo builds a new Section or subclass with the same settings and new line
 * objects. Transpose walks another section's lines and coda lines and sends each chord through
 * TransposeChord to the static Transposer. It then takes over that section's line lists.
 * TransposeChord logs a bad chord and falls back, so one bad chord does not end the walk.
 */
using Chordinator.Core.Domain;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core.Domain
{
    public class Section : INotifyPropertyChanged
    {
        int _id;
        int _parentId;
        string _name;
        string _abbreviation;
        List<ChordProLine> _lines;
        List<ChordProLine> _codaLines;
        string _mDNotes;
        string _colorCircleLight;
        string _colorCircleDark;
        string _colorText;
        string _colorBg;
        string _colorBorder;
        bool _songMapRepeat;
        int _songMapRepeatCount;
        bool _chordProRepeat;
        int _chordProRepeatCount;
        bool _mdRepeat;
        int _mdRepeatCount;
        bool _rhythmOnly;
        int _keyID;
        string _key;
        int _setlistSongSectionId;
        int _sectionID;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both lists start empty, so CopyTo can Add straight into a new instance's Lines; the
        /// setters still accept null later.
        /// </summary>
        public Section()
        {
            Lines = new List<ChordProLine>();
            CodaLines = new List<ChordProLine>();
        }
        public int ID
        {
            get => _id;
            set
            {
                // Every setter here follows this rule: a value equal to the stored one returns
                // with no event, so setting Name to "Verse" twice raises PropertyChanged once.
                if (_id == value) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public int ParentID
        {
            get => _parentId;
            set
            {
                if (_parentId == value) return;
                _parentId = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public string Abbreviation
        {
            get => _abbreviation;
            set
            {
                if (string.Equals(_abbreviation, value)) return;
                _abbreviation = value;
                OnPropertyChanged();
            }
        }

        public List<ChordProLine> Lines
        {
            get => _lines;
            set
            {
                // Equals on lists compares references, so assigning a different list with the same
                // lines raises PropertyChanged, while adding or removing lines in the current list
                // raises nothing.
                if (Equals(_lines, value)) return;
                _lines = value;
                OnPropertyChanged();
            }
        }

        public List<ChordProLine> CodaLines
        {
            get => _codaLines;
            set
            {
                if (Equals(_codaLines, value)) return;
                _codaLines = value;
                OnPropertyChanged();
            }
        }

        public string MDNotes
        {
            get => _mDNotes;
            set
            {
                if (string.Equals(_mDNotes, value)) return;
                _mDNotes = value;
                OnPropertyChanged();
            }
        }

        public string ColorCircleLight
        {
            get => _colorCircleLight;
            set
            {
                if (string.Equals(_colorCircleLight, value)) return;
                _colorCircleLight = value;
                OnPropertyChanged();
            }
        }

        public string ColorCircleDark
        {
            get => _colorCircleDark;
            set
            {
                if (string.Equals(_colorCircleDark, value)) return;
                _colorCircleDark = value;
                OnPropertyChanged();
            }
        }

        public string ColorText
        {
            get => _colorText;
            set
            {
                if (string.Equals(_colorText, value)) return;
                _colorText = value;
                OnPropertyChanged();
            }
        }

        public string ColorBg
        {
            get => _colorBg;
            set
            {
                if (string.Equals(_colorBg, value)) return;
                _colorBg = value;
                OnPropertyChanged();
            }
        }

        public string ColorBorder
        {
            get => _colorBorder;
            set
            {
                if (string.Equals(_colorBorder, value)) return;
                _colorBorder = value;
                OnPropertyChanged();
            }
        }

        public bool SongMapRepeat
        {
            get => _songMapRepeat;
            set
            {
                if (_songMapRepeat == value) return;
                _songMapRepeat = value;
                OnPropertyChanged();
            }
        }

        public int SongMapRepeatCount
        {
            get => _songMapRepeatCount;
            set
            {
                if (_songMapRepeatCount == value) return;
                _songMapRepeatCount = value;
                OnPropertyChanged();
            }
        }

        public bool ChordProRepeat
        {
            get => _chordProRepeat;
            set
            {
                if (_chordProRepeat == value) return;
                _chordProRepeat = value;
                OnPropertyChanged();
            }
        }

        public int ChordProRepeatCount
        {
            get => _chordProRepeatCount;
            set
            {
                if (_chordProRepeatCount == value) return;
                _chordProRepeatCount = value;
                OnPropertyChanged();
            }
        }

        public bool MdRepeat
        {
            get => _mdRepeat;
            set
            {
                if (_mdRepeat == value) return;
                _mdRepeat = value;
                OnPropertyChanged();
            }
        }

        public int MdRepeatCount
        {
            get => _mdRepeatCount;
            set
            {
                if (_mdRepeatCount == value) return;
                _mdRepeatCount = value;
                OnPropertyChanged();
            }
        }

        public bool RhythmOnly
        {
            get => _rhythmOnly;
            set
            {
                if (_rhythmOnly == value) return;
                _rhythmOnly = value;
                OnPropertyChanged();
            }
        }

        public int KeyID
        {
            get => _keyID;
            set
            {
                if (_keyID == value) return;
                _keyID = value;
                OnPropertyChanged();
            }
        }

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value)) return;
                _key = value;
                OnPropertyChanged();
            }
        }

        public int SetlistSongSectionID
        {
            get => _setlistSongSectionId;
            set
            {
                if (_setlistSongSectionId == value) return;
                _setlistSongSectionId = value;
                OnPropertyChanged();
            }
        }

        public int SectionID
        {
            get => _sectionID;
            set
            {
                if (_sectionID == value) return;
                _sectionID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates T through its public parameterless constructor, which runs this class's
        /// constructor and gives the copy empty lists, then copies every scalar property including
        /// the IDs; being virtual, a subclass can copy more.
        /// </summary>
        public virtual T CopyTo<T>() where T: Section
        {
            var section = Activator.CreateInstance<T>();

            section.Abbreviation = Abbreviation;
            section.ChordProRepeat = ChordProRepeat;
            section.ChordProRepeatCount = ChordProRepeatCount;
            // CodaLines gets a new list of new ChordProLine objects, like Lines; a null coda list
            // stays null.
            section.CodaLines = CodaLines?.Select(line => new ChordProLine()
            {
                IsRhythmOnly = line.IsRhythmOnly,
                LineNumber = line.LineNumber,
                Blocks = line.Blocks.Copy()
            }).ToList();
            section.ColorBg = ColorBg;
            section.ColorBorder = ColorBorder;
            section.ColorCircleDark = ColorCircleDark;
            section.ColorCircleLight = ColorCircleLight;
            section.ColorText = ColorText;
            section.ID = ID;
            section.Key = Key;
            section.KeyID = KeyID;
            section.MDNotes = MDNotes;
            section.MdRepeat = MdRepeat;
            section.MdRepeatCount = MdRepeatCount;
            section.Name = Name;
            section.SetlistSongSectionID = SetlistSongSectionID;
            section.ParentID = ParentID;
            section.RhythmOnly = RhythmOnly;
            section.SongMapRepeat = SongMapRepeat;
            section.SongMapRepeatCount = SongMapRepeatCount;
            section.SectionID = SectionID;
            // Lines must be non-null here; each line becomes a new ChordProLine with IsRhythmOnly,
            // LineNumber and Blocks.Copy(), appended in source order.
            foreach (var line in Lines)
            {
                var newLine = new ChordProLine()
                {
                    IsRhythmOnly = line.IsRhythmOnly,
                    LineNumber = line.LineNumber,
                    Blocks = line.Blocks.Copy()
                };
                section.Lines.Add(newLine);
            }
            return section;
        }

        /// <summary>
        /// Converts chordDisplay with ToChordSystem and asks Transposer for the chord moved from
        /// originalKey to newKey, also passing section.Key; no state of this instance is read.
        /// </summary>
        public Chord TransposeChord(Chord chord, ChordDisplay chordDisplay, Section section, string originalKey, string newKey)
        {
            // Starting from the input chord means a thrown exception only gets logged and the
            // untransposed chord is returned.
            var newChord = chord;
            try
            {
                newChord = Transposer.TransposeChord(chord, chordDisplay.ToChordSystem(), originalKey, newKey, section.Key, failOnError: false);
                // A result with IsValid false is logged and replaced by a new Chord of the
                // original text, still flagged invalid, so the block keeps the text that was
                // written.
                if (!newChord.IsValid)
                {
                    App.Logger().Warn("Found invalid chordpro " + chord.OriginalText);
                    newChord = new Chord(chord.OriginalText) { IsValid = false };
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, string.Format("Exception occurred while transposing {0} to {1} from {2} to {3}", chord, chordDisplay, originalKey, newKey));
            }
            return newChord;
        }
        /// <summary>
        /// Replaces chords in place on transposeSection's blocks, so anyone else holding those
        /// lines sees the change, then adopts its Lines and CodaLines as this section's own.
        /// </summary>
        public virtual void Transpose(ChordDisplay chordDisplay, string originalKey, string newKey, Section transposeSection)
        {
            // For Numerals and Numbers the caller's newKey is discarded for
            // ChordDisplayDefault.Numeral or .Number; other displays have no case and keep newKey
            // as given.
            switch (chordDisplay)
            {
                case ChordDisplay.Numerals:
                    newKey = ChordDisplayDefault.Numeral;
                    break;
                case ChordDisplay.Numbers:
                    newKey = ChordDisplayDefault.Number;
                    break;
            }

            // transposeSection.Lines is not null-checked; blocks with a null Chord are skipped,
            // and this section is passed, so its Key goes to the transposer.
            foreach (var line in transposeSection.Lines)
            {
                foreach (var chordpro in line.Blocks)
                {
                    if (chordpro.Chord != null)
                    {
                        chordpro.Chord = TransposeChord(chordpro.Chord, chordDisplay, this, originalKey, newKey);
                    }
                }
            }

            // A null or empty coda list skips this loop; here transposeSection is passed, so its
            // Key is used for coda chords.
            if (transposeSection.CodaLines != null && transposeSection.CodaLines.Count > 0)
            {
                foreach (var checkLine in transposeSection.CodaLines)
                {
                    foreach (var chordpro in checkLine.Blocks)
                    {
                        if (chordpro.Chord != null)
                        {
                            chordpro.Chord = TransposeChord(chordpro.Chord, chordDisplay, transposeSection, originalKey, newKey);
                        }
                    }
                }
            }
            // Shares transposeSection's list objects; the event fires only when the reference
            // differs, so Transpose(d, k1, k2, this) raises nothing.
            Lines = transposeSection.Lines;
            CodaLines = transposeSection.CodaLines;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, e.g. "Key" from the Key setter;
        /// with no subscribers the call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
