/*
 * Result wrapper whose Payload holds one AnnotationListItem.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class AnnotationListItemResult : LogicResult<AnnotationListItem>
    {
    }
}
