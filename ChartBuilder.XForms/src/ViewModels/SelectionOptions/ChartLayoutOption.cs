/*
 * Binds the customization base to ChartLayout values and adds nothing beyond the base's copy-in
 * and copy-out of a filter setting.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class ChartLayoutOption : ChartCustomizationOption<ChartLayout>
    {
        public ChartLayoutOption(ChartFilterSetting<ChartLayout> setting) : base(setting) { }
    }
}
