/*
 * Declares read-only float sizes for a key and capo view: section, key, flat and sharp sign, capo
 * and fret label sizes and paddings, plus overall height, row height, margin and spacing.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IKeyCapoSettings
	{
		float SectionLabelFontSize { get; }
		float KeyLabelTopPadding { get; }
		float KeyLabelBottomPadding { get; }
		float KeyWidth { get; }
		/// <summary>
		/// Flat and sharp signs have their own width and height, separate from KeyWidth.
		/// </summary>
		float FlatSharpWidth { get; }
		float FlatSharpHeight { get; }
		float CapoLabelLeadingPadding { get; }
		float CapoLabelTopPadding { get; }
		float CapoLabelBottomPadding { get; }
		float FretLabelFontSize { get; }
		float FretLabelLeadingPadding { get; }
		float FretLabelTopPadding { get; }
		float Height { get; }
		float LanguageHeight { get; }
		float FontSize { get; }
		float RowHeight { get; }
		float Margin { get; }
		float Spacing { get; }
	}
}
