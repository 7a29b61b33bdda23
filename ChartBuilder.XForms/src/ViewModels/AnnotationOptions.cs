/*
 * Immutable bundle of one chart's annotation settings: its content type, a duplicate-sections flag
 * and the selectable annotation options.
 */
using ChartBuilder.Core.Enum;
using System.Collections.ObjectModel;

namespace ChartBuilder.XForms.ViewModels
{
    public class AnnotationOptions
    {
        public AnnotationOptions(ChartContentType chartType, bool hasDuplicateSections, ObservableCollection<AnnotationOptionViewModel> options)
        {
            ChartType = chartType;
            HasDuplicateSections = hasDuplicateSections;
            // Keeps the caller's collection instance, so later adds or removals on it show up
            // here.
            Options = options;
        }

        public ChartContentType ChartType { get; }

        public bool HasDuplicateSections { get; }

        public ObservableCollection<AnnotationOptionViewModel> Options { get; }
    }
}
