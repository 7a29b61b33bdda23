/*
 * Direction a colour gradient runs: vertical, diagonal or horizontal.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum GradientDirection
    {
        TopToBottom,
        TopLeftToBottomRight,
        LeftToRight
    }
}
