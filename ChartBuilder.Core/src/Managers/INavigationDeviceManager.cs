/*
 * Tracks navigation devices in a dictionary keyed by string, one connected device and a settable
 * mode, with async calls to read and save mapped devices and to connect to default devices or a
 * chosen one; a synchronous call opens a device settings screen.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Managers
{
	public interface INavigationDeviceManager
	{
		NavigationDevice ConnectedDevice { get; }
		Dictionary<string, NavigationDevice> Devices { get; }
		NavigationDeviceServiceMode Mode { get; set; }
		Task<List<NavigationDevice>> GetMappedDevicesAsync();
		Task SaveMappedDeviceAsync(NavigationDevice navigationDevice);
		Task ConnectToDefaultDevicesAsync();
		Task ConnectToDeviceAsync(NavigationDevice device);
		void OpenAirTurnDeviceSettings();
	}
}
