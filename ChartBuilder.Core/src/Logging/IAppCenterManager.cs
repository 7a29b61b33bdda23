/*
 * Service flags are the bits 1, 2 and 4, so All equals 7; Start takes any combination of them plus
 * an app secret, and the user ID is set separately and asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Logging
{
	[Flags]
	public enum AppCenterServiceFlags
	{
		None = 0,
		CrashReporting = 1 << 0,
		Analytics = 1 << 1,
		Distribution = 1 << 2,

		All = CrashReporting | Analytics | Distribution
	}

	public interface IAppCenterManager
	{
		void Start(AppCenterServiceFlags services, string appSecret);
		Task SetAppCenterUserIDAsync();
	}
}
