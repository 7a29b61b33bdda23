/*
 * Holds a single read-only float, the top padding for a login view.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IPhoneMenuSettings
	{
		float LoginViewTopPadding { get; }
	}
}
