/*
 * Chart content kinds: DralalioChart, CloudChart, Pad or Click, numbered from zero.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartContentType
    {
        DralalioChart,
        CloudChart,
        Pad,
        Click
    }
}
