/*
 * Exposes three read-only system info objects: BasicSystemInfo, TokenSystemInfo, and a SystemInfo
 * through DeviceInfo.
 */
using ChartBuilder.Core.Domain;
namespace ChartBuilder.Core.Interfaces
{
	public interface ISystemInfoProvider
	{
		BasicSystemInfo BasicSystemInfo { get; }
		TokenSystemInfo TokenSystemInfo { get; }
		SystemInfo DeviceInfo { get; }
	}
}
