/*
 * Returns an ILogger; when omitted, the two string arguments are filled by the compiler with the
 * caller's file path and member name.
 */
using System.Runtime.CompilerServices;

namespace ChartBuilder.Core.Interfaces
{
	public interface ILogManager
	{
		ILogger GetLog([CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerPropertyName = "");
	}
}
