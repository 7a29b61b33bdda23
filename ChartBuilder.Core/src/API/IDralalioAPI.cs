/*
 * Declares the asynchronous catalog queries: top songs, new releases, search and discovery, paged
 * listings of artists, albums, songs, themes and genres, chart and PDF retrieval, subscription
 * info and the user's library. Listing calls take free search text and a page number, most also
 * take a SearchOrder, and optional IDs narrow what is asked for.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Dralalio;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.API
{
    public interface IDralalioAPI
    {
        Task<SongsResultDTO> GetTopSongsAsync();
        Task<SongsResultDTO> GetNewReleasesAsync();
        Task<DralalioSearchResultDTO> SearchAsync(string searchText);
        Task<DiscoveryResultDTO> DiscoverAsync(bool onlyIncludeSongsWithCharts);
        Task<ArtistListResultDTO> GetArtistsAsync(string searchText, int pageNumber, SearchOrder searchOrder);
        /// <summary>
        /// artistID defaults to null, so callers may list albums without naming an artist.
        /// </summary>
        Task<AlbumListResultDTO> GetAlbumsAsync(string searchText, int pageNumber, SearchOrder searchOrder, int? artistID = null);
        Task<AlbumDetailResultDTO> GetAlbumDetailAsync(int albumID);
        /// <summary>
        /// The four optional IDs default to null, so callers name only the filters they need.
        /// </summary>
        Task<SongListResultDTO> GetSongsAsync(string searchText, int pageNumber, SearchOrder searchOrder, bool onlySongsWithCharts,
                                              int? artistID = null,
                                              int? albumID = null, int? themeID = null, int? genreID = null);
        Task<ChartResultDTO> GetChartAsync(int chartLanguageID);
        Task<ChartResultDTO> GetSongSectionDataAsync(int songID);
        Task<ChartResultDTO> GetDemoSetlistChartAsync(int songID, int setlistSongID, int siteID, int languageID);
        Task<ThemeListResultDTO> GetThemesAsync(string searchText, int pageNumber);
        Task<GenreListResultDTO> GetGenresAsync(string searchText, int pageNumber);
        Task<SubscriptionResultDTO> GetSubscriptionInfoAsync();
        Task<LibraryResultDTO> GetLibraryAsync(string searchText, int pageNumber, SearchOrder searchOrder, LibraryFilterType filter);
        Task<PdfListResultDTO> GetPdfListAsync(int libraryID);
        /// <summary>
        /// Unlike its siblings this method's name has no Async suffix, though it still returns a
        /// Task.
        /// </summary>
        Task<PdfChartResultDTO> GetPdfUrl(int pdfID);
    }
}
