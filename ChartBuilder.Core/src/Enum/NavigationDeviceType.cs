/*
 * Kinds of navigation device, with Unknown as the zero default.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum NavigationDeviceType
    {
        Unknown,
        Keyboard,
        AirDirect,
        Midi,
        AirTurn,
        Clicker
    }
}
