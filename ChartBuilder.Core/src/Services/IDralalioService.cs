/*
 * Declares async catalog queries: top songs, new releases, text search, discovery and paged
 * listings of artists, albums, songs, themes, genres and library songs, plus an album detail
 * lookup and an account refresh that returns a bool.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Enum;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IDralalioService
	{
		Task<SongListResult> GetTopSongsAsync ();
		Task<SongListResult> GetNewReleasesAsync ();
		Task<DralalioSearchLogicResult> SearchAsync (string searchText);
		Task<DralalioDiscoveryLogicResult> DiscoverAsync (bool onlyIncludeSongsWithCharts);
		/// <summary>
		/// Paged queries take a search text and a page number; artists, albums, songs and library
		/// songs also take a SearchOrder, themes and genres do not.
		/// </summary>
		Task<ArtistListResult> GetArtistsAsync (string searchText, int pageNumber, SearchOrder searchOrder);
		Task<AlbumListResult> GetAlbumsAsync (string searchText, int pageNumber, SearchOrder searchOrder, int? artistID = null);
		Task<AlbumDetailResult> GetAlbumDetailAsync (int albumID);
		/// <summary>
		/// Artist, album, theme and genre IDs are nullable and default to null; onlySongsWithCharts
		/// is required.
		/// </summary>
		Task<DralalioSongListResult> GetSongsAsync (string searchText, int pageNumber, SearchOrder searchOrder, bool onlySongsWithCharts, int? artistID = null, int? albumID = null, int? themeID = null, int? genreID = null);
		Task<ThemeListResult> GetThemesAsync (string searchText, int pageNumber);
		Task<GenreListResult> GetGenresAsync (string searchText, int pageNumber);
		Task<bool> RefreshAccountInfoAsync ();
		/// <summary>
		/// Library songs take a LibraryFilterType instead of the nullable ID filters.
		/// </summary>
		Task<LibraryListResult> GetLibrarySongsAsync (string searchText, int pageNumber, SearchOrder searchOrder, LibraryFilterType filter);
	}
}
