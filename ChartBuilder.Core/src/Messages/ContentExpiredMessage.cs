/*
 * Carries no data; receivers respond to its arrival.
 */
namespace ChartBuilder.Core.Messages
{
    public class ContentExpiredMessage
    {
        public ContentExpiredMessage()
        {
        }
    }
}
