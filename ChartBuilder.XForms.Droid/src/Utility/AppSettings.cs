/*
 * Supplies Android's regular and bold system font names to the shared settings base.
 */
using ChartBuilder.Core.Utility;


namespace ChartBuilder.XForms.Droid.Utility
{
	public class AppSettings : AppSettingsBase
	{
		public override string SystemFontName => "helveticaneue";

		public override string BoldSystemFontName => "helveticaneue_bold";
	}
}
