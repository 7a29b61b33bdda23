/*
 * Dropdown item that shows a navigation device by its name and keeps the device object for the
 * caller.
 */
using ChartBuilder.Core.Domain;
using System.Diagnostics.CodeAnalysis;
using GalaSoft.MvvmLight;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class NavigationDeviceDropdownOption : SelectableOption
    {
        private NavigationDevice device;

        public NavigationDeviceDropdownOption(NavigationDevice device)
        {
            // The title is read once here, so later changes to the device's name do not reach
            // Title.
            Title = device.DeviceName;
            Device = device;
        }

        public NavigationDevice Device
        {
            get => device;
            private set
            {
                // object.Equals is used here, so a device type that overrides Equals is compared
                // by value.
                if (Equals(device, value)) { return; }
                device = value;
                RaisePropertyChanged(nameof(Device));
            }
        }
    }
}
