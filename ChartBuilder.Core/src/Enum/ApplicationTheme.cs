/*
 * Theme choices for the app: Light, Dark or System, with Light first.
 */
namespace ChartBuilder.Core.Enum
{
	public enum ApplicationTheme
	{
		Light,
		Dark,
		System
	}
}
