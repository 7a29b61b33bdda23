/*
 * Declares read-only sizes for a list screen with a sidebar, content area, tabs, a title, a sort
 * control, a search bar and song and setlist rows. SongItemMargins and SetlistItemMargins are
 * Thickness values; every other member is a float.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface ISongSetlistListSettings
	{
		float SidebarWidth { get; }
		float ContentWidth { get; }
		float HighlightWidth { get; }
		float TabHeight { get; }
		float TitleFontSize { get; }

		float SortFontSize { get; }
		float SortTopPadding { get; }
		float SortRightPadding { get; }

		float SongTitleFontSize { get; }
		float SongPublisherFontSize { get; }
		float SetlistTitleFontSize { get; }
		float SetlistSongDetailsFontSize { get; }

		float TitleTopPadding { get; }
		float TitleLeftPadding { get; }

		/// <summary>
		/// Search bar group: top padding, side margins, height and font size.
		/// </summary>
		float SearchBarTopPadding { get; }
		float SearchBarMargins { get; }
		float SearchBarHeight { get; }
		float SearchBarFontSize { get; }

		float ListTopPadding { get; }

		/// <summary>
		/// Setlist and song rows have separate heights and image sizes, so each list is sized on
		/// its own.
		/// </summary>
		float SetlistItemHeight { get; }
		float SongItemHeight { get; }

		float SetlistImageSize { get; }
		float SongImageSize { get; }

		Thickness SongItemMargins { get; }

		float SongTitleLeftPadding { get; }
		float SongTitleRightPadding { get; }
		float SongPublisherLeftPadding { get; }
		float SongPublisherRightPadding { get; }
		float SongPublisherTopPadding { get; }

		float SetlistDetailsTopPadding { get; }

		/// <summary>
		/// Image size for a composite image on a setlist row, distinct from SetlistImageSize.
		/// </summary>
		float SetlistCompositeImageSize { get; }

		Thickness SetlistItemMargins { get; }

		float SetlistTitleLeftPadding { get; }
		float SetlistTitleRightPadding { get; }
		float SetlistDateLeftPadding { get; }
		float SetlistDisclosureArrowTopPadding { get; }
		float SetlistDisclosureArrowBottomPadding { get; }
		/// <summary>
		/// Create and open-and-edit setlist buttons have separate heights; the bottom padding,
		/// margin and font size that follow belong to the create button.
		/// </summary>
		float CreateSetlistButtonHeight { get; }
		float OpenAndEditSetlistButtonHeight { get; }
		float CreateSetlistButtonBottomPadding { get; }
		float CreateSetlistButtonMargin { get; }
		float CreateSetlistFontSize { get; }
	}
}
