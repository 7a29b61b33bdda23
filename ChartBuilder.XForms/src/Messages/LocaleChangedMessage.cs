/*
 * Carries no data; sending an instance is itself the notification.
 */
namespace ChartBuilder.XForms.Messages
{
    public class LocaleChangedMessage
    {
        public LocaleChangedMessage() { }
    }
}
