/*
 * Result carrying a Domain.Chart plus a NotFoundOffline flag that starts false.
 */
namespace ChartBuilder.Core.LogicResults
{
    public class ChartResult : LogicResult<Domain.Chart>
    {
        public bool NotFoundOffline { get; set; }
    }
}
