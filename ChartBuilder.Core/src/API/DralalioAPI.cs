using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Dralalio;
using ChartBuilder.Core.Domain;
using static ChartBuilder.Core.Constants.RecordPaging;

namespace ChartBuilder.Core.API
{
    public class DralalioAPI : IDralalioAPI
    {
        private readonly IApiProcessor _apiProcessor;

        public DralalioAPI(IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
        }

        public Task<SongsResultDTO> GetTopSongsAsync()
        {
            return _apiProcessor.PostAsync<SongsResultDTO, object>(ApiResourceString.TopSongs, null);
        }

        public Task<SongsResultDTO> GetNewReleasesAsync()
        {
            return _apiProcessor.PostAsync<SongsResultDTO, object>(ApiResourceString.NewReleases, null);
        }

        public Task<DralalioSearchResultDTO> SearchAsync(string searchText)
        {
            var request = new PagedListSearchRequestDTO(searchText) { PageNumber = DEFAULT_PAGE, PageSize = DEFAULT_SEARCH_PAGE_SIZE };
            return _apiProcessor.PostAsync<DralalioSearchResultDTO, PagedListSearchRequestDTO>(ApiResourceString.DralalioSearch, request);
        }

        public Task<DiscoveryResultDTO> DiscoverAsync(bool onlyIncludeSongsWithCharts)
        {
            var request = new DiscoveryRequestDTO { OnlyWithCharts = onlyIncludeSongsWithCharts };
            return _apiProcessor.PostAsync<DiscoveryResultDTO, DiscoveryRequestDTO>(ApiResourceString.Discovery, request);
        }

        public Task<ArtistListResultDTO> GetArtistsAsync(string searchText, int pageNumber, SearchOrder searchOrder)
        {
            var request = new ArtistListRequestDTO(searchText, searchOrder, SortDirectionFor(searchOrder))
            {
                PageNumber = pageNumber,
                PageSize = DEFAULT_SEARCH_PAGE_SIZE
            };
            return _apiProcessor.PostAsync<ArtistListResultDTO, ArtistListRequestDTO>(ApiResourceString.Artists, request);
        }

        public Task<AlbumListResultDTO> GetAlbumsAsync(string searchText, int pageNumber, SearchOrder searchOrder, int? artistID = null)
        {
            var request = new AlbumListRequestDTO(searchText, searchOrder, SortDirectionFor(searchOrder), artistID)
            {
                PageNumber = pageNumber,
                PageSize = DEFAULT_SEARCH_PAGE_SIZE
            };
            return _apiProcessor.PostAsync<AlbumListResultDTO, AlbumListRequestDTO>(ApiResourceString.Albums, request);
        }

        public Task<AlbumDetailResultDTO> GetAlbumDetailAsync(int albumID)
        {
            var request = new AlbumDetailRequestDTO(albumID);
            return _apiProcessor.PostAsync<AlbumDetailResultDTO, AlbumDetailRequestDTO>(ApiResourceString.AlbumDetail, request);
        }

        public Task<SongListResultDTO> GetSongsAsync(string searchText, int pageNumber, SearchOrder searchOrder, bool onlySongsWithCharts,
            int? artistID = null, int? albumID = null, int? themeID = null, int? genreID = null)
        {
            var request = new SongListRequestDTO(searchText, searchOrder, SortDirectionFor(searchOrder), onlySongsWithCharts)
            {
                PageNumber = pageNumber,
                PageSize = SONGS_PAGE_SIZE,
                ArtistID = artistID,
                AlbumID = albumID,
                ThemeID = themeID,
                GenreID = genreID
            };
            return _apiProcessor.PostAsync<SongListResultDTO, SongListRequestDTO>(ApiResourceString.DralalioSongs, request);
        }

        public Task<ChartResultDTO> GetChartAsync(int chartLanguageID)
        {
            var request = new ChartRequestDTO(chartLanguageID);
            return _apiProcessor.PostAsync<ChartResultDTO, ChartRequestDTO>(ApiResourceString.ChartDownload, request);
        }

        public Task<ChartResultDTO> GetSongSectionDataAsync(int songID)
        {
            var request = new SongSectionRequestDTO(songID);
            return _apiProcessor.PostAsync<ChartResultDTO, SongSectionRequestDTO>(ApiResourceString.ChartDownload, request);
        }

        public Task<ChartResultDTO> GetDemoSetlistChartAsync(int songID, int setlistSongID, int siteID, int languageID)
        {
            var request = new DemoSetlistChartRequestDTO(songID, setlistSongID, siteID, languageID);
            return _apiProcessor.PostAsync<ChartResultDTO, DemoSetlistChartRequestDTO>(ApiResourceString.DemoSetlistChart, request);
        }

        public Task<ThemeListResultDTO> GetThemesAsync(string searchText, int pageNumber)
        {
            var request = new PagedListSearchRequestDTO(searchText) { PageNumber = pageNumber, PageSize = DEFAULT_SEARCH_PAGE_SIZE };
            return _apiProcessor.PostAsync<ThemeListResultDTO, PagedListSearchRequestDTO>(ApiResourceString.Themes, request);
        }

        public Task<GenreListResultDTO> GetGenresAsync(string searchText, int pageNumber)
        {
            var request = new PagedListSearchRequestDTO(searchText) { PageNumber = pageNumber, PageSize = DEFAULT_SEARCH_PAGE_SIZE };
            return _apiProcessor.PostAsync<GenreListResultDTO, PagedListSearchRequestDTO>(ApiResourceString.Genre, request);
        }

        public Task<SubscriptionResultDTO> GetSubscriptionInfoAsync()
        {
            var request = new SubscriptionInfoRequestDTO();
            return _apiProcessor.PostAsync<SubscriptionResultDTO, SubscriptionInfoRequestDTO>(ApiResourceString.SubscriptionInfo, request);
        }

        public Task<LibraryResultDTO> GetLibraryAsync(string searchText, int pageNumber, SearchOrder searchOrder, LibraryFilterType filter)
        {
            var request = new LibraryRequestDTO(searchText)
            {
                PageNumber = pageNumber,
                PageSize = SONGS_PAGE_SIZE,
                LibraryFilterType = filter,
                SearchOrder = searchOrder,
                SortDirection = SortDirectionFor(searchOrder)
            };
            return _apiProcessor.PostAsync<LibraryResultDTO, LibraryRequestDTO>(ApiResourceString.Library, request);
        }

        public Task<PdfListResultDTO> GetPdfListAsync(int libraryID)
        {
            return _apiProcessor.PostAsync<PdfListResultDTO, object>(ApiResourceString.PdfList, new { LibraryID = libraryID });
        }

        public Task<PdfChartResultDTO> GetPdfUrl(int pdfID)
        {
            return _apiProcessor.PostAsync<PdfChartResultDTO, object>(ApiResourceString.PdfDownload, new { PdfID = pdfID });
        }

        // Names sort A to Z; popularity and date added show the highest first
        private static DralalioSearchSortDirection SortDirectionFor(SearchOrder searchOrder)
        {
            return searchOrder == SearchOrder.Alphabetical ? DralalioSearchSortDirection.Ascending : DralalioSearchSortDirection.Descending;
        }
    }
}
