/*
 * Kind of chart selected: None, ChordPro, PDF or a button.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum ChartSelectionType
    {
        None,
        ChordPro,
        PDF,
        Button
    }
}
