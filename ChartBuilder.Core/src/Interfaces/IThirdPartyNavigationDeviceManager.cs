/*
 * Exposes a List of NavigationDevice through a getter; IMidiDeviceManager extends this interface.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.Interfaces
{
	public interface IThirdPartyNavigationDeviceManager
	{
		List<NavigationDevice> Devices { get; }
	}
}
