/*
 * Result wrapper whose Payload holds a single SetlistLite.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class SetlistLiteResult : LogicResult<SetlistLite>
    {
    }
}
