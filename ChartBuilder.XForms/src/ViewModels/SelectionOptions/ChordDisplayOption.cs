/*
 * Ties the customization base to ChordDisplay values, copying a filter setting in and back out.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class ChordDisplayOption : ChartCustomizationOption<ChordDisplay>
    {
        public ChordDisplayOption(ChartFilterSetting<ChordDisplay> setting) : base(setting) { }
    }
}
