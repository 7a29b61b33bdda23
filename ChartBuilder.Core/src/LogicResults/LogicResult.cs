/*
 * Adds a typed Payload to the success and failure state held by LogicResultBase.
 */
namespace ChartBuilder.Core.LogicResults
{
    public class LogicResult<T> : LogicResultBase
    {
        public T Payload { get; set; }
    }
}
