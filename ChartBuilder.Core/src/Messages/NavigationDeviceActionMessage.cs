/*
 * Reports a raw key from a navigation device. NavigationDeviceManager compares ActionKey with the
 * connected device's mappings only when DeviceType matches.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Messages
{
    public class NavigationDeviceActionMessage
    {
        public NavigationDeviceActionMessage(NavigationDeviceType deviceType, string actionKey)
        {
            ActionKey = actionKey;
            DeviceType = deviceType;
        }

        public string ActionKey { get; }
        public NavigationDeviceType DeviceType { get; }
    }
}
