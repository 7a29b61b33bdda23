/*
 * Base for options built from a ChartFilterSetting. The constructor copies title, image and enum
 * value in, and AsChartFilterSetting builds a new setting from the option's current values.
 */
using ChartBuilder.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public abstract class ChartCustomizationOption<T> : SelectableOption where T : struct
    {
        public ChartCustomizationOption(ChartFilterSetting<T> filterSetting)
        {
            Title = filterSetting.Title;
            ImageResource = filterSetting.ImageResource;
            Type = filterSetting.Type;
        }

        public T Type { get; }

        public ChartFilterSetting<T> AsChartFilterSetting()
            => new ChartFilterSetting<T> { ImageResource = ImageResource, Title = Title, Type = Type };
    }
}
