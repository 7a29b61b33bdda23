/*
 * Whether device input drives chart navigation or is being mapped to keys.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum NavigationDeviceServiceMode
    {
        ChartNavigation,
        DeviceKeyMapping
    }
}
