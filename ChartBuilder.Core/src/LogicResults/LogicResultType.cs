/*
 * Two outcomes, with Failed as 0, so a default-initialized value reads as Failed.
 */
namespace ChartBuilder.Core.LogicResults
{
    public enum LogicResultType
    {
        Failed = 0,
        Success = 1,
    }
}
