/*
 * Holds the older per-user chart display choices: layout, chart type, chord display and section
 * type, plus three feature flags. Each choice is a ChartFilterSetting whose getter overwrites its
 * Title from a matching entry in a catalog list built from AppResources, so a stored instance
 * shows the current resource text. Default builds the starting settings and picks the layout from
 * the device idiom. AsShortSummary packs the choices into a compact string and only warns when it
 * runs long.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// Kept only so serialized copies of this older type can still be read; new settings live in
    /// ChartCustomizations.
    /// </summary>
    [Obsolete("This type has been superseded by ChartCustomizations, but needs to stick around to handle old versions that still have this type serialized on their devices")]
    public class ChartSettings
    {
        /// <summary>
        /// Backing fields hold whatever the setters or a deserializer assign; the getters patch
        /// their Title on each read.
        /// </summary>
        private ChartFilterSetting<ChartLayout> _chartLayout;
        private ChartFilterSetting<ChartType> _chartType;
        private ChartFilterSetting<ChordDisplay> _chordDisplay;
        private ChartFilterSetting<SongSectionType> _songSectionType;

        public ChartFilterSetting<ChartLayout> ChartLayout
        {
            get
            {
                // Single throws if the stored Type appears zero times or more than once in
                // Layouts, so every ChartLayout value that can be stored needs exactly one catalog
                // entry. A null setting is returned as null without a lookup.
                if (_chartLayout is object)
                    _chartLayout.Title = Layouts.Single(x => x.Type == _chartLayout.Type).Title;
                return _chartLayout;
            }
            set
            {
                _chartLayout = value;
            }
        }
        public ChartFilterSetting<ChartType> ChartType
        {
            get
            {
                if (_chartType is object)
                    _chartType.Title = ChartTypes.Single(x => x.Type == _chartType.Type).Title;
                return _chartType;
            }
            set
            {
                _chartType = value;
            }
        }
        /// <summary>
        /// Each read builds a new list and rereads AppResources, so changes made to a returned list
        /// are not kept and every title lookup in a getter allocates a fresh catalog.
        /// </summary>
        public List<ChartFilterSetting<ChartType>> ChartTypes => new List<ChartFilterSetting<ChartType>>
        {
            new ChartFilterSetting<ChartType>
            {
                Type = Core.Enum.ChartType.ChordsOverLyrics,
                Title = AppResources.ChordLyricText,
                ImageResource = "res:chordsLyric.svg"
            },
            new ChartFilterSetting<ChartType>
            {
                Type = Core.Enum.ChartType.LyricsOnly,
                Title = AppResources.LyricsText,
                ImageResource = "res:lyrics.svg"
            },
            new ChartFilterSetting<ChartType>
            {
                Type = Core.Enum.ChartType.SongMap,
                Title = AppResources.SongMapText,
                ImageResource = "res:songMap.svg"
            },
            new ChartFilterSetting<ChartType>
            {
                Type = Core.Enum.ChartType.ChordsOnly,
                Title = AppResources.ChordsOnlyText,
                ImageResource = "res:chordsOnly.svg"
            },
        };
        /// <summary>
        /// Same pattern as ChartLayout: a non-null value gets its Title replaced from
        /// ChordDisplays, and Single throws on an unlisted or duplicated Type.
        /// </summary>
        public ChartFilterSetting<ChordDisplay> ChordDisplay
        {
            get
            {
                if (_chordDisplay is object)
                    _chordDisplay.Title = ChordDisplays.Single(x => x.Type == _chordDisplay.Type).Title;
                return _chordDisplay;
            }
            set
            {
                _chordDisplay = value;
            }
        }
        public List<ChartFilterSetting<ChordDisplay>> ChordDisplays => new List<ChartFilterSetting<ChordDisplay>>
        {
            new ChartFilterSetting<ChordDisplay>
            {
                Type = Core.Enum.ChordDisplay.Chords,
                Title = AppResources.ChordsText,
                ImageResource = "res:chords.svg"
            },
            new ChartFilterSetting<ChordDisplay>
            {
                Type = Core.Enum.ChordDisplay.Numerals,
                Title = AppResources.NumeralsText,
                ImageResource = "res:numerals.svg"
            },
            new ChartFilterSetting<ChordDisplay>
            {
                Type = Core.Enum.ChordDisplay.Numbers,
                Title = AppResources.NumbersText,
                ImageResource = "res:numbers.svg"
            },
            new ChartFilterSetting<ChordDisplay>
            {
                Type = Core.Enum.ChordDisplay.DoReMi,
                Title = AppResources.DoReMiText,
                ImageResource = "res:do-re-mi.svg"
            },
        };

        /// <summary>
        /// These three flags are plain values with no catalog; Default sets all of them to true.
        /// </summary>
        public bool IsMDNotesEnabled { get; set; }
        public bool IsSectionOutlinesEnabled { get; set; }
        public bool IsSongMapEnabled { get; set; }

        /// <summary>
        /// Order here is the order callers see; ChartLayout's getter depends only on each Type
        /// appearing once.
        /// </summary>
        public List<ChartFilterSetting<ChartLayout>> Layouts => new List<ChartFilterSetting<ChartLayout>>
        {
            new ChartFilterSetting<ChartLayout>
            {
                Type = Core.Enum.ChartLayout.Paging,
                Title = AppResources.PagingText,
                ImageResource = "res:paging.svg"
            },
            new ChartFilterSetting<ChartLayout>
            {
                Type = Core.Enum.ChartLayout.Scrolling,
                Title = AppResources.ScrollingText,
                ImageResource = "res:scrolling.svg"
            }
        };
        /// <summary>
        /// A non-null value gets its Title from SongSectionTypes; note that the Full entry is
        /// titled with VerbatimText.
        /// </summary>
        public ChartFilterSetting<SongSectionType> SongSectionType
        {
            get
            {
                if (_songSectionType is object)
                    _songSectionType.Title = SongSectionTypes.Single(x => x.Type == _songSectionType.Type).Title;
                return _songSectionType;
            }
            set
            {
                _songSectionType = value;
            }
        }
        public List<ChartFilterSetting<SongSectionType>> SongSectionTypes => new List<ChartFilterSetting<SongSectionType>>
        {
            new ChartFilterSetting<SongSectionType>
            {
                Type = Core.Enum.SongSectionType.Condensed,
                Title = AppResources.CondensedText,
                ImageResource = "res:condensed.svg"
            },
            new ChartFilterSetting<SongSectionType>
            {
                Type = Core.Enum.SongSectionType.Full,
                Title = AppResources.VerbatimText,
                ImageResource = "res:full.svg"
            }
        };

        /// <summary>
        /// ChartLayout follows the device idiom: any idiom other than the enum's default value gets
        /// Paging, and the default idiom gets Scrolling. The other choices are fixed:
        /// ChordsOverLyrics, Chords and Full, with all three flags on.
        /// </summary>
        public static ChartSettings Default(IDevice device) => new ChartSettings
        {
            ChartType = new ChartFilterSetting<ChartType>
            {
                Type = Core.Enum.ChartType.ChordsOverLyrics,
                Title = AppResources.ChordLyricText,
                ImageResource = "res:chordsLyric.svg"
            },
            ChartLayout = device.Idiom != default(Core.Enum.DeviceIdiom) ?
                new ChartFilterSetting<ChartLayout>
                {
                    Type = Core.Enum.ChartLayout.Paging,
                    Title = AppResources.PagingText,
                    ImageResource = "res:paging.svg"
                }
                :
                new ChartFilterSetting<ChartLayout>
                {
                    Type = Core.Enum.ChartLayout.Scrolling,
                    Title = AppResources.ScrollingText,
                    ImageResource = "res:scrolling.svg"
                },
            ChordDisplay = new ChartFilterSetting<ChordDisplay>
            {
                Type = Core.Enum.ChordDisplay.Chords,
                Title = AppResources.ChordsText,
                ImageResource = "res:chords.svg"
            },
            SongSectionType = new ChartFilterSetting<SongSectionType>
            {
                Type = Core.Enum.SongSectionType.Full,
                Title = AppResources.VerbatimText,
                ImageResource = "res:full.svg"
            },
            IsSongMapEnabled = true,
            IsMDNotesEnabled = true,
            IsSectionOutlinesEnabled = true
        };

        /// <summary>
        /// Takes the first five characters of each enum name (four for the section type) and turns
        /// each flag into 0 or 1. For Paging, ChordsOverLyrics, Chords, Full and all flags true the
        /// result is CL[Pagin]CT[Chord]CD[Chord]SST[Full]MDN[1]SO[1]SM[1]. Substring throws if an
        /// enum name is shorter than the length taken, and a null setting throws when its Type is
        /// read.
        /// </summary>
        public string AsShortSummary()
        {
            string shortSummary =
                $"CL[{ChartLayout.Type.ToString().Substring(0, 5)}]" +
                $"CT[{ChartType.Type.ToString().Substring(0, 5)}]" +
                $"CD[{ChordDisplay.Type.ToString().Substring(0, 5)}]" +
                $"SST[{SongSectionType.Type.ToString().Substring(0, 4)}]" +
                $"{string.Format("MDN[{0}]SO[{1}]SM[{2}]", Convert.ToInt32(IsMDNotesEnabled), Convert.ToInt32(IsSectionOutlinesEnabled), Convert.ToInt32(IsSongMapEnabled))}";

            // Going over the limit only logs a warning; the full string is still returned
            // untruncated.
            const int maxChars = 125;
            if (shortSummary.Length > maxChars)
                App.Logger().Warn($"Chart Settings Short summary should not be more than {maxChars} characters in length");

            return shortSummary;
        }
    }
}
