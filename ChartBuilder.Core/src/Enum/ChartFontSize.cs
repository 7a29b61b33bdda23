/*
 * Chart text size steps, from Standard, the default, up to ExtraLarge.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartFontSize
    {
        Standard,
        Large,
        ExtraLarge
    }
}
