/*
 * Asks the chart to perform a navigation action. LastPageOfSong starts false and can be set after
 * construction.
 */
namespace ChartBuilder.Core.Messages
{
    using Enum;

    public class NavigationDeviceChartActionRequestMessage
    {
        public NavigationDeviceChartActionRequestMessage(NavigationDeviceAction action)
        {
            Action = action;
        }

        public NavigationDeviceAction Action { get; }
        public bool LastPageOfSong { get; set; }= false;
    }
}
