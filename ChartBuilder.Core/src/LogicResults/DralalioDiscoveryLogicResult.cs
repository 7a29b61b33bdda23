/*
 * Result wrapping a DralalioDiscoveryResult. It is created with a new instance, so Payload starts
 * non-null.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class DralalioDiscoveryLogicResult : LogicResult<DralalioDiscoveryResult>
    {        
        public DralalioDiscoveryLogicResult()
        {
            Payload = new DralalioDiscoveryResult();
        }
    }
}
