/*
 * Which corner of its container an element is placed in.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum CornerPlacement
    {
        TopLeft,
        TopRight,        
        BottomLeft,        
        BottomRight        
    }
}
