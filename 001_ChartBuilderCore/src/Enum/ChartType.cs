using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartType
    {
        ChordsOverLyrics,
        LyricsOnly,
        SongMap,
        Rhythm,
        ChordsOnly
    }
}
