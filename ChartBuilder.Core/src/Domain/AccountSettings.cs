using ChartBuilder.Core.Enum;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// Account settings
    /// </summary>
    public class AccountSettings
    {
        List<string> _bluetoothDeviceAppCenterLog;

        /// <summary>
        /// Which theme to use
        /// </summary>
        public ApplicationTheme ApplicationTheme { get; set; }

        /// <summary>
        /// Which tab in the bottom tabstrip to show upon app launch
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Long text log to send to Appcenter when the user terminates - used to debug bluetooth
        /// </summary>
        public List<string> BluetoothDeviceAppCenterLog
        {
            get => _bluetoothDeviceAppCenterLog ?? (_bluetoothDeviceAppCenterLog = new List<string>());

            set => _bluetoothDeviceAppCenterLog = value;
        }
    }
}
