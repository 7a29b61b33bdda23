/*
 * Ties the customization base to ChartType values; all state and conversion come from the base.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class ChartTypeOption : ChartCustomizationOption<ChartType>
    {
        public ChartTypeOption(ChartFilterSetting<ChartType> setting) : base(setting) { }
    }
}
