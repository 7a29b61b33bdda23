/*
 * Reports whether the sidebar is now open.
 */
namespace ChartBuilder.Core.Messages
{
    public class SidebarOpenStateChangedMessage
    {
        public SidebarOpenStateChangedMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        public bool IsOpen { get; }
    }
}
