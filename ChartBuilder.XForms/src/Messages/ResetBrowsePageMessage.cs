/*
 * Carries no data; the message type alone is the signal.
 */
namespace ChartBuilder.XForms.Messages
{
    public class ResetBrowsePageMessage
    {
        public ResetBrowsePageMessage() { }
    }
}
