/*
 * Carries no data; its arrival alone is the signal.
 */
namespace ChartBuilder.Core.Messages
{
    public class AuthenticationChangedMessage
    {
        public AuthenticationChangedMessage()
        {
        }
    }
}
