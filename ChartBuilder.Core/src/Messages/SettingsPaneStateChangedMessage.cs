/*
 * Reports whether the settings pane is now open or closed.
 */
namespace ChartBuilder.Core.Messages
{
    public class SettingsPaneStateChangedMessage
    {
        public SettingsPaneStateChangedMessage(bool isOpened)
        {
            IsOpened = isOpened;
        }

        public bool IsOpened { get; }
    }
}
