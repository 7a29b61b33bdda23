/*
 * Holds a user's chart display settings, with device-based defaults from Default and change
 * notification added by PropertyChanged.Fody. The four option properties store ChartFilterSetting
 * objects, but each read refreshes the stored Title from ChartCustomizationCollections, so
 * settings saved under another language show current text. Font size drives a derived font scale
 * and a cached measurements object. Turning the rehearsal mix player on or off is broadcast over
 * the messenger, and the two summary methods flatten the settings into strings for logging.
 */
using System;
using System.Linq;

using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using Newtonsoft.Json;

using PropertyChanged;

namespace ChartBuilder.Core.Domain
{
    [AddINotifyPropertyChangedInterface]
    public class ChartCustomizations
    {
        private ChartMeasurements _currentChartMeasurements;
        private ChartFilterSetting<ChartLayout> _chartLayout;
        private ChartFilterSetting<ChartType> _chartType;
        private ChartFilterSetting<ChordDisplay> _chordDisplay;
        private ChartFilterSetting<SongSectionType> _songSectionType;
        private ChartFontSize _chartFontSize;

        /// <summary>
        /// Excluded from JSON serialization, so it is neither saved nor restored with the settings.
        /// </summary>
        [JsonIgnore]
        public bool ApplyingChanges { get; set; }
        
        public ChartFilterSetting<ChartLayout> ChartLayout
        {
            get
            {
                // Here we check we got an updated name, the settings might have been built whilst we were running in another language 
                if (_chartLayout != null)
                {
                    // Single needs exactly one entry with this Type and throws if none or several
                    // match. The stored object's Title is overwritten in place, so every holder of
                    // that object sees the refreshed text.
                    _chartLayout.Title = ChartCustomizationCollections.Layouts.Single(x => x.Type == _chartLayout.Type).Title;
                }
                return _chartLayout;
            }
            set
            {
                // ChartFilterSetting does not override Equals, so this is a reference check: a
                // different object with the same Type is still stored.
                if (Equals(_chartLayout, value))
                {
                    return;
                }
                _chartLayout = value;
            }
        }
        
        public ChartFilterSetting<ChartType> ChartType
        {
            get
            {
                // Here we check we got an updated name, the settings might have been built whilst we were running in another language 
                if (_chartType != null)
                {
                    _chartType.Title = ChartCustomizationCollections.ChartTypes.Single(x => x.Type == _chartType.Type).Title;
                }

                return _chartType;
            }
            set
            {
                if (Equals(_chartType, value))
                {
                    return;
                }
            
                _chartType = value;
            }
        }
        
        public ChartFilterSetting<ChordDisplay> ChordDisplay
        {
            get
            {
                // Here we check we got an updated name, the settings might have been built whilst we were running in another language 
                if (_chordDisplay != null)
                {
                    _chordDisplay.Title = ChartCustomizationCollections.ChordDisplays.Single(x => x.Type == _chordDisplay.Type).Title;
                }

                return _chordDisplay;
            }
            set
            {
                if (Equals(_chordDisplay, value))
                {
                    return;
                }
                _chordDisplay = value;
            }
        }

        public bool IsMDNotesEnabled { get; set; }

        public bool IsRehearsalMixPlayerEnabled { get; set; }

        public bool IsSectionOutlinesEnabled { get; set; }
        public bool IsSongMapEnabled { get; set; }
        public bool IsPdfThemeMatchingEnabled { get; set; }

        public ChartFilterSetting<SongSectionType> SongSectionType
        {
            get
            {
                if (_songSectionType != null)
                {
                    _songSectionType.Title = ChartCustomizationCollections.SongSectionTypes.Single(x => x.Type == _songSectionType.Type).Title;
                }
            
                return _songSectionType;
            }
            set
            {
                if (Equals(_songSectionType, value))
                {
                    return;
                }
                _songSectionType = value;
            }
        }

        /// <summary>
        /// The rehearsal mix player forces full sections whatever the user chose, and a missing
        /// setting also falls back to Full. For example, with the player off and Condensed stored
        /// this gives Condensed; with the player on it gives Full.
        /// </summary>
        public SongSectionType SongSectionTypeApplied => IsRehearsalMixPlayerEnabled || SongSectionType == null
            ? ChartBuilder.Core.Enum.SongSectionType.Full
            : SongSectionType.Type;
        
        public float ChartScale { get; set; }

        public ChartFontSize ChartFontSize
        {
            get => _chartFontSize;
            set
            {
                if (_chartFontSize == value)
                {
                    return;
                }

                _chartFontSize = value;
                // ChartFontScale is kept in step here, so Constants.ChartFontScales needs an entry
                // for every size that is set.
                ChartFontScale = Constants.ChartFontScales[value];
            }
        }

        /// <summary>
        /// Starts at the Standard scale so the value is usable before any font size is set, because
        /// the setter returns early when the new size equals the current one.
        /// </summary>
        public float ChartFontScale { get; private set; } = Constants.ChartFontScales[ChartFontSize.Standard];

        public static ChartCustomizations Default(IDevice device)
        {
            // Phones get the scrolling layout and no section outlines, while every other idiom
            // gets paging with outlines. All other options are the same on every device, with
            // every feature toggle on.
            var chartCustomizations = new ChartCustomizations
            {
                ChartType = new ChartFilterSetting<ChartType> {Type = ChartBuilder.Core.Enum.ChartType.ChordsOverLyrics, Title = AppResources.ChordLyricText, ImageResource = "res:chordsLyric.svg"},
                ChordDisplay = new ChartFilterSetting<ChordDisplay> {Type = ChartBuilder.Core.Enum.ChordDisplay.Chords, Title = AppResources.ChordsText, ImageResource = "res:chords.svg"},
                ChartLayout =  device.Idiom != DeviceIdiom.Phone ? new ChartFilterSetting<ChartLayout> { Type = ChartBuilder.Core.Enum.ChartLayout.Paging, Title = AppResources.PagingText, ImageResource = "res:paging.svg" } : new ChartFilterSetting<ChartLayout> { Type = ChartBuilder.Core.Enum.ChartLayout.Scrolling, Title = AppResources.ScrollingText, ImageResource = "res:scrolling.svg" },
                SongSectionType = new ChartFilterSetting<SongSectionType> {Type = ChartBuilder.Core.Enum.SongSectionType.Full,  Title = AppResources.VerbatimText, ImageResource = "res:full.svg"},
                IsSongMapEnabled = true,
                IsMDNotesEnabled = true,
                IsRehearsalMixPlayerEnabled = true,
                IsPdfThemeMatchingEnabled = true,
                IsSectionOutlinesEnabled = device.Idiom != DeviceIdiom.Phone,
                ChartFontSize = ChartFontSize.Standard
            };

            return chartCustomizations;
        }
 
        public string AsShortSummary()
        {
            // Takes the first five letters of each enum name (four for sections) and writes
            // toggles as 0 or 1. For example, a phone default reads
            // CL[Scrol]CT[Chord]CD[Chord]SST[Full]MDN[1]RMP[1]SO[0]SM[1]. All four option
            // properties must be non-null here.
            var s = "CL[" + ChartLayout.Type.ToString().Substring(0, 5) 
                    + "]CT[" + ChartType.Type.ToString().Substring(0, 5)
                    + "]CD[" + ChordDisplay.Type.ToString().Substring(0, 5)
                    + "]SST[" + SongSectionType.Type.ToString().Substring(0, 4) + "]"
                    + $"MDN[{Convert.ToInt32(IsMDNotesEnabled)}]RMP[{Convert.ToInt32(IsRehearsalMixPlayerEnabled)}]SO[{Convert.ToInt32(IsSectionOutlinesEnabled)}]SM[{Convert.ToInt32(IsSongMapEnabled)}]";
            
            // An over-long summary is only logged as a warning, and the full string is still
            // returned.
            if (s.Length > Constants.Analytics.APP_CENTER_PROPERTY_CHAR_LIMIT)
            {
                App.Logger().Warn($"Chart Settings Short summary should not be more than {Constants.Analytics.APP_CENTER_PROPERTY_CHAR_LIMIT} characters in length");
            }

            return s;
        }

        public string AsSummary()
        {
            // Uses full enum names and True/False toggles, so unlike the short form it has no
            // truncation or length check.
            return "ChartLayout[" + ChartLayout.Type + 
                           "] ChartType[" + ChartType.Type +
                           "] ChordDisplay[" + ChordDisplay.Type +
                           "] SongSections[" + SongSectionType.Type +
                           "] " + $"MDNotes[{IsMDNotesEnabled}] RMixPlayerOn[{IsRehearsalMixPlayerEnabled}] SectionOoutlines[{IsSectionOutlinesEnabled}] SongMap[{IsSongMapEnabled}]";
        }

        /// <summary>
        /// PropertyChanged.Fody calls this after IsRehearsalMixPlayerEnabled changes, and it passes
        /// the new value to listeners through the app messenger.
        /// </summary>
        public void OnIsRehearsalMixPlayerEnabledChanged()
        {
            App.Messenger.Send(new RehearsalMixPlayerToggleUpdatedMessage(IsRehearsalMixPlayerEnabled));
        }

        public ChartMeasurements GetChartMeasurements()
        {
            // Rebuilds only when there is no cached object or its font size no longer matches; a
            // null cache yields null here, so it always differs.
            if (_currentChartMeasurements?.FontSize != ChartFontSize)
            {
                _currentChartMeasurements = new ChartMeasurements(ChartFontSize);
            }

            return _currentChartMeasurements;
        }
    }
}
