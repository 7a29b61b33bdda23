/*
 * Empty message; only its arrival is the signal.
 */
namespace ChartBuilder.Core.Messages
{
    public class SectionsUpdatedMessage
    {
        public SectionsUpdatedMessage()
        {
        }
    }
}
