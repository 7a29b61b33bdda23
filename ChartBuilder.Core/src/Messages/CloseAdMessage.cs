/*
 * Message with no payload; only its arrival matters.
 */
namespace ChartBuilder.Core.Messages
{
    public class CloseAdMessage
    {
        public CloseAdMessage()
        {
        }
    }
}
