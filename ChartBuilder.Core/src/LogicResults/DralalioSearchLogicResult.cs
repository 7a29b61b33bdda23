/*
 * Result wrapping a DralalioSearchResult, preset with a new instance as Payload.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class DralalioSearchLogicResult : LogicResult<DralalioSearchResult>
    {
        public DralalioSearchLogicResult()
        {
            Payload = new DralalioSearchResult();
        }
    }
}
