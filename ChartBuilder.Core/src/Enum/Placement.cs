using System;

namespace ChartBuilder.Core.Enum
{
    /// <summary>
    /// Side of an anchor an element sits on: left, above, right or below.
    /// </summary>
    public enum Placement
    {
        Left,
        Above,
        Right,
        Below
    }
}
