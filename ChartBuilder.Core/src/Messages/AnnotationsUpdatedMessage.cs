/*
 * Publishes the annotation list for one chart language and content type, plus whether the chart
 * has duplicate sections. The list is held by reference, so later changes by the sender are
 * visible to receivers.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Collections.Generic;

namespace ChartBuilder.Core.Messages
{
    public class AnnotationsUpdatedMessage
    {
        public AnnotationsUpdatedMessage(int chartLanguageID, List<AnnotationListItem> annotations, ChartContentType chartType, bool hasDuplicateSections)
        {
            ChartLanguageID = chartLanguageID;
            UpdatedAnnotations = annotations;
            ChartType = chartType;
            HasDuplicateSections = hasDuplicateSections;
        }

        public List<AnnotationListItem> UpdatedAnnotations { get; }
        public int ChartLanguageID { get; }
        public ChartContentType ChartType { get; }
        public bool HasDuplicateSections { get; }
    }
}
