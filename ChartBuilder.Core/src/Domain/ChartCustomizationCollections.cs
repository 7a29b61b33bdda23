/*
 * Supplies the fixed option lists for each chart setting, pairing an enum value with a localized
 * title and an image resource. Each property builds a fresh list on every read, so the titles come
 * from the resources as they stand at that moment. Callers may also change a returned list without
 * affecting anyone else's. The chart settings look their titles up here by enum value, so each
 * value must appear exactly once per list.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.Core.Domain
{
    public static class ChartCustomizationCollections
    {
        /// <summary>
        /// Entries are found by Type with Single in the chart settings, so a second entry with the
        /// same Type, or a missing one, would make those lookups throw.
        /// </summary>
        public static List<ChartFilterSetting<ChordDisplay>> ChordDisplays => new List<ChartFilterSetting<ChordDisplay>>()
        {
            new ChartFilterSetting<ChordDisplay>() {Type = ChordDisplay.Chords, Title = AppResources.ChordsText, ImageResource="res:chords.svg"},
            new ChartFilterSetting<ChordDisplay>() {Type = ChordDisplay.Numerals, Title = AppResources.NumeralsText, ImageResource="res:numerals.svg"},
            new ChartFilterSetting<ChordDisplay>() {Type = ChordDisplay.Numbers, Title = AppResources.NumbersText, ImageResource="res:numbers.svg"},
            new ChartFilterSetting<ChordDisplay>() {Type = ChordDisplay.DoReMi, Title = AppResources.DoReMiText, ImageResource="res:do-re-mi.svg"}
        };

        public static List<ChartFilterSetting<ChartType>> ChartTypes => new List<ChartFilterSetting<ChartType>>()
        {
            new ChartFilterSetting<ChartType>() {Type = ChartType.ChordsOverLyrics, Title = AppResources.ChordLyricText, ImageResource="res:chordsLyric.svg"},
            new ChartFilterSetting<ChartType>() {Type = ChartType.LyricsOnly, Title = AppResources.LyricsText, ImageResource="res:lyrics.svg"},
            new ChartFilterSetting<ChartType>() {Type = ChartType.SongMap, Title = AppResources.SongMapText, ImageResource="res:songMap.svg"},
            new ChartFilterSetting<ChartType>() {Type = ChartType.ChordsOnly, Title = AppResources.ChordsOnlyText, ImageResource="res:chordsOnly.svg"}
        };

        public static List<ChartFilterSetting<SongSectionType>> SongSectionTypes => new List<ChartFilterSetting<SongSectionType>>()
        {
            new ChartFilterSetting<SongSectionType>() {Type = SongSectionType.Condensed, Title = AppResources.CondensedText, ImageResource="res:condensed.svg"},
            new ChartFilterSetting<SongSectionType>() {Type = SongSectionType.Full, Title = AppResources.VerbatimText, ImageResource="res:full.svg"}
        };

        public static List<ChartFilterSetting<ChartLayout>> Layouts => new List<ChartFilterSetting<ChartLayout>>()
        {
            new ChartFilterSetting<ChartLayout>() {Type = ChartLayout.Paging, Title = AppResources.PagingText, ImageResource="res:paging.svg"},
            new ChartFilterSetting<ChartLayout>() {Type = ChartLayout.Scrolling, Title = AppResources.ScrollingText, ImageResource="res:scrolling.svg"}
        };
    }
}
