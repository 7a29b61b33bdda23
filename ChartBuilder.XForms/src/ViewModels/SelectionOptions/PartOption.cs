/*
 * Selectable part whose availability is derived from two flags: it counts as available when stored
 * offline or when the device is online.
 */
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class PartOption : SelectableOption
    {
        private bool isAvailableOffline;
        private bool isDeviceOnline;
        public PartOption(int partID, string title, bool availableOffline)
        {
            PartID = partID;
            Title = title;
            IsAvailableOffline = availableOffline;
        }

        public int PartID { get; }

        public bool IsAvailableOffline
        {
            get => isAvailableOffline;
            set
            {
                if (isAvailableOffline == value) { return; }
                isAvailableOffline = value;
                // IsAvailable has no field of its own, so each flag setter announces it as well.
                // For example, with offline false, setting IsDeviceOnline to true flips
                // IsAvailable from false to true, and bound views learn of it only through this
                // notice.
                RaisePropertyChanged(nameof(IsAvailable));
                RaisePropertyChanged(nameof(IsAvailableOffline));
            }
        }

        public bool IsDeviceOnline
        {
            get => isDeviceOnline;
            set
            {
                if (isDeviceOnline == value) { return; }
                isDeviceOnline = value;
                RaisePropertyChanged(nameof(IsAvailable));
                RaisePropertyChanged(nameof(IsDeviceOnline));
            }
        }

        public bool IsAvailable => IsAvailableOffline || IsDeviceOnline;
    }
}
