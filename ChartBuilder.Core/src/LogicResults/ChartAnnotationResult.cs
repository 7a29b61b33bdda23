/*
 * Result wrapper whose Payload holds a single ChartAnnotation.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class ChartAnnotationResult : LogicResult<ChartAnnotation>
    {
    }
}
