/*
 * Carries no data; receivers react to its arrival alone.
 */
namespace ChartBuilder.Core.Messages
{
    public class ApplicationInitializedMessage
    {
    }
}
