/*
 * Result wrapper whose Payload is one AnnotationSyncResult.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class AnnotationSyncLogicResult : LogicResult<AnnotationSyncResult>
    {
    }
}
