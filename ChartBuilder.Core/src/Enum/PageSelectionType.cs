/*
 * What a page selection refers to: a setlist chart or a chart page.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum PageSelectionType
    {
        SetlistChart,
        ChartPage
    }
}
