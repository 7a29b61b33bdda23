/*
 * Host platform, numbered from one, so zero matches no member.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum Platform
    {
        iOS = 1,
        Android = 2,
        Mac = 3,
        Windows = 4
    }
}
