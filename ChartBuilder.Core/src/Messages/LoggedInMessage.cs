/*
 * Carries no data; its arrival alone is the signal.
 */
namespace ChartBuilder.Core.Messages
{
    public class LoggedInMessage
    {
        public LoggedInMessage()
        {
        }
    }
}
