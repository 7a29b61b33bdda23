/*
 * Chart navigation action a device input triggers, or None for nothing.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum NavigationDeviceAction
    {
        None,
        SongPrevious,
        SongNext,
        PagePrevious,
        PageNext
    }
}
