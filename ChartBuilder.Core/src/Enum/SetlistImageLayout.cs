/*
 * How setlist artwork is arranged: default, four images or first image.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum SetlistImageLayout
    {
        Default,
        FourImages,
        FirstImage
    }
}
