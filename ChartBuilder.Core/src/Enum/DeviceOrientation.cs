/*
 * Screen orientation, portrait or landscape, with Portrait as the zero default.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum DeviceOrientation
    {
        Portrait,
        Landscape
    }
}
