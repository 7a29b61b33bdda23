/*
 * Adds connect and disconnect calls to the Devices list inherited from
 * IThirdPartyNavigationDeviceManager.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IMidiDeviceManager : IThirdPartyNavigationDeviceManager
	{
		void ConnectToDevices();
		void DisconnectDevices();
	}
}
