/*
 * Song section detail levels: Condensed, Full, None or RhythmReal, numbered from zero.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum SongSectionType
    {
        Condensed,
        Full,
        None,
        RhythmReal
    }
}
