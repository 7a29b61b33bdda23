/*
 * Asks for the given menu tab to be shown.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Messages
{
    public class ShowTabMessage
    {
        public ShowTabMessage(MenuTab tab)
        {
            Tab = tab;
        }

        public MenuTab Tab { get; }
    }
}
