/*
 * Reads and sets a CultureInfo, and returns region information as a string.
 */
using System.Globalization;

namespace ChartBuilder.Core.Interfaces
{
	public interface ILocale
	{
		CultureInfo GetCurrentCultureInfo();
		void Set(CultureInfo ci);
		string GetCurrentRegionInfo();
	}
}
