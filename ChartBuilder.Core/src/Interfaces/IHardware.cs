/*
 * Bluetooth navigation device managers that connect and disconnect a device, with the AirTurn
 * manager also able to show a settings screen.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IBluetoothDeviceManager : IThirdPartyNavigationDeviceManager
    {
        void ConnectToDevice(NavigationDevice device);
        void DisconnectDevice(NavigationDevice device);
    }

    public interface IAirTurnDeviceManager : IBluetoothDeviceManager
    {
        void ShowSettings();
    }
}
