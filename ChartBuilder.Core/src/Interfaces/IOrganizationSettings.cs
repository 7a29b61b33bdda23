/*
 * Read-only layout values for an organization picker; unlike most settings here they are doubles,
 * and IsTwoColumns is a bool flag.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IOrganizationSettings
	{
		double ClosePadding { get; }

		double SelectOrgTextFontSize { get; }
		double Width { get; }
		double Height { get; }
		double Spacing { get; }
		double LeftPadding { get; }
		double TopPadding { get; }
		double BottomPadding { get; }
		double ImageSize { get; }
		double TitleLeftPadding { get; }
		double TitleRightPadding { get; }
		double TitleFontSize { get; }
		double CurrentTextFontSize { get; }
		double CurrentTextTopPadding { get; }
		bool IsTwoColumns { get; }
	}
}
