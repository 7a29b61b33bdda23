/*
 * Ties the customization base to song section types, copying a filter setting in and back out.
 */
using ChartBuilder.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class SongSectionTypeSetting : ChartCustomizationOption<Core.Enum.SongSectionType>
    {
        public SongSectionTypeSetting(ChartFilterSetting<Core.Enum.SongSectionType> setting) : base(setting) { }
    }
}
