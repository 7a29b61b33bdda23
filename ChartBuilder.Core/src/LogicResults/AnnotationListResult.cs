/*
 * Result carrying a list of AnnotationListItem. The constructor sets an empty list, so a new
 * result can be iterated or added to without a null check.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class AnnotationListResult : LogicResult<List<AnnotationListItem>>
    {
        public AnnotationListResult()
        {
            Payload = new List<AnnotationListItem>();
        }        
    }
}
