/*
 * Chart formats, from chords over lyrics to tab, where ChordsOverLyrics is the default as the zero
 * value.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartType
    {
        ChordsOverLyrics,
        LyricsOnly,
        SongMap,
        Rhythm,
        ChordsOnly,
        Full,
        Vocals,
        StaffNotation,
        NameOnly,
        Lead,
        MDOnly,
        Arrangement,
        Tab
    }
}
