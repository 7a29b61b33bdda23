/*
 * Reports which menu tab the sidebar has switched to.
 */
namespace ChartBuilder.Core.Messages
{
    using Enum;

    public class SidebarTabChangedMessage
    {
        public SidebarTabChangedMessage(MenuTab menuTab)
        {
            MenuTab = menuTab;
        }

        public MenuTab MenuTab { get; }
    }
}
