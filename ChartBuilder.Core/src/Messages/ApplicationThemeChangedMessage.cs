/*
 * Empty message type; only its arrival is meaningful to receivers.
 */
namespace ChartBuilder.Core.Messages
{
    public class ApplicationThemeChangedMessage
    {
    }
}
