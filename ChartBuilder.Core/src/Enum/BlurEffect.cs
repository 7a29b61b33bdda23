/*
 * Blur effect styles, light or dark, where Light is the default.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum BlurEffect
    {
        Light,
        Dark
    }
}
