/*
 * Read-only sizes for language rows; LanguageRowMargins is a Thickness, every other member a
 * float.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface ILanguageSettings
	{
		float FontSize { get; }
		float ChartLanguageFontSize { get; }
		float RowHeight { get; }
		float ItemWidth { get; }
		Thickness LanguageRowMargins { get; }
		float Margin { get; }
	}
}
