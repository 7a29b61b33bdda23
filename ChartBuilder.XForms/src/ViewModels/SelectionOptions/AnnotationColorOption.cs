/*
 * Pairs a Forms display colour, held as the option's Value, with the annotation colour it stands
 * for, as a selectable item with no title or image.
 */
using ChartBuilder.Core.Annotations;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class AnnotationColorOption : SelectableOption<Color>
    {
        public AnnotationColorOption(Color value, AnnotationColor color, bool isSelected = false)
            : base(value, null, null, isSelected) => Color = color;

        public AnnotationColor Color { get; }
    }
}
