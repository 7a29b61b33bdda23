/*
 * Empty message; receivers act only on its arrival.
 */
namespace ChartBuilder.Core.Messages
{
    public class LoggedOutMessage
    {
        public LoggedOutMessage()
        {
        }
    }
}
