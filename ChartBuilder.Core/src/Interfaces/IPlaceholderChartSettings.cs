/*
 * Declares read-only float sizes for a placeholder chart: its width, heights in normal and
 * condensed forms with or without an unlock-chart button, corner radius, and the spacing and font
 * sizes of album image, title, artist, divider, song info and help-link labels.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IPlaceholderChartSettings
	{
		float PlaceholderWidth { get; }
		float PlaceholderCondensedHeight { get; }
		float PlaceholderHeight { get; }
		/// <summary>
		/// Each of the two heights has a variant for when the unlock-chart button is shown.
		/// </summary>
		float PlaceholderHeightWithUnlockChartButton { get; }
		float PlaceholderCondensedHeightWithUnlockChartButton { get; }
		float PlaceholderCornerRadius { get; }
		/// <summary>
		/// Height threshold tied to the song map, kept with the condensed heights above.
		/// </summary>
		float SongMapHeightLimitToCondenseView { get; }
		float AlbumImageDimension { get; }
		float AlbumImageTopPadding { get; }
		float SongTitleLabelTopPadding { get; }
		float SongTitleLabelFontSize { get; }
		float SongTitleSidePadding { get; }
		float ArtistLabelTopPadding { get; }
		float ArtistLabelFontSize { get; }
		float DividerWidth { get; }
		float DividerTopPadding { get; }
		float SongInfoLabelVerticalPadding { get; }
		float SongInfoLabelFontSize { get; }
		float UnlockChartButtonHeight { get; }
		float UnlockChartButtonWidth { get; }
		float UnlockChartButtonFontSize { get; }
		float UnlockChartButtonVerticalPadding { get; }
		float NoDataHelpLinkLabelFontSize { get; }
		float NoDataHelpLinkLabelBottomPadding { get; }
		/// <summary>
		/// The only member that takes an argument: the top padding depends on whether the RMix
		/// player is enabled.
		/// </summary>
		float ResolvePlaceholderTopPadding(bool isRMixPlayerEnabled);
	}
}
