/*
 * Device form factor of phone, tablet or other, where Phone is the default.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum DeviceIdiom
    {
        Phone,
        Tablet,
        Other
    }
}
