/*
 * Wraps the remote catalogue API in one service that returns typed result objects instead of raw
 * DTOs. Each public method first checks connectivity and then calls the matching API method. If
 * the reply is Authenticated, it turns each DTO into a domain model through the parsing service
 * and copies any paging fields. Otherwise it marks the result failed with the API message, or with
 * "No Connectivity" when offline. The paged browse and detail calls are serialised by one static
 * semaphore, which every instance shares. RefreshAccountInfoAsync instead writes server account
 * and subscription data back into the current account and saves it.
 */
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    /// <summary>
    /// Stateless apart from its injected collaborators and the shared static semaphore, so any
    /// number of instances can coexist; callers tell success from failure by the result object's
    /// failure state, not by exceptions, except in the account refresh path.
    /// </summary>
    public class DralalioService : IDralalioService
    {
        private readonly IDralalioAPI _api;
        private readonly IConnectivityService _connectivity;
        /// <summary>
        /// Kept as a dependency but read by none of the methods in this class.
        /// </summary>
        private readonly IChartRepository _chartRepository;
        private readonly IDtoParsingService _parsingService;
        /// <summary>
        /// Supplies the current account; album detail reads its subscription state, and
        /// RefreshAccountInfoAsync mutates and saves it.
        /// </summary>
        private readonly IAccountProvider _accountProvider;
        /// <summary>
        /// Static, with a maximum count of one, so at most one paged browse, album detail or
        /// library call runs at a time across every instance; the top songs, new releases, search,
        /// discover and account refresh calls do not take it.
        /// </summary>
        private static readonly SemaphoreSlim _mutex = new SemaphoreSlim(initialCount: 1, maxCount: 1);

        public DralalioService(IDralalioAPI api, IChartRepository chartRepository, IDtoParsingService parsingService, IConnectivityService connectivity, IAccountProvider accountProvider)
        {
            _api = api;
            _chartRepository = chartRepository;
            _connectivity = connectivity;
            _parsingService = parsingService;
            _accountProvider = accountProvider;
        }

        /// <summary>
        /// Returns an empty, non-failed payload when the API is authenticated but sends no songs,
        /// so an empty list alone does not signal an error.
        /// </summary>
        public async Task<SongListResult> GetTopSongsAsync()
        {
            var result = new SongListResult();
            App.Logger().Trace($"Fetching Top Songs...");

            if (_connectivity.IsConnected)
            {
                App.Logger().Trace($"... from api");

                var apiResult = await _api.GetTopSongsAsync();

                // Any result type other than Authenticated counts as failure, and its message is
                // passed through unchanged to the caller.
                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    // Payload order follows the API order, one parsed song per DTO with no
                    // de-duplication.
                    foreach (var dto in apiResult.Songs)
                    {
                        var song = _parsingService.ParseSong(dto);
                        result.Payload.Add(song);
                    }
                }
                else
                {
                    App.Logger().Warn($"Failed to get Top Songs {apiResult.Message}");
                    result.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Trace($"... no Top Songs - user is offline");

                result.Fail("No Connectivity");
            }

            return result;
        }

        /// <summary>
        /// Follows the same path as GetTopSongsAsync, only against the new releases endpoint; no
        /// paging data is copied because the API result is not paged here.
        /// </summary>
        public async Task<SongListResult> GetNewReleasesAsync()
        {
            var result = new SongListResult();
            App.Logger().Trace($"Fetching New Releases...");

            if (_connectivity.IsConnected)
            {
                App.Logger().Trace($"... from api");

                var apiResult = await _api.GetNewReleasesAsync();

                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    foreach (var dto in apiResult.Songs)
                    {
                        var song = _parsingService.ParseSong(dto);
                        result.Payload.Add(song);
                    }
                }
                else
                {
                    App.Logger().Warn($"Failed to get New Releases {apiResult.Message}");
                    result.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Trace($"... no New Releases - user is offline");

                result.Fail("No Connectivity");
            }

            return result;
        }

        /// <summary>
        /// Fills three independent lists from one API call; on failure none of them is filled, so
        /// callers should check the failure state before reading any of them.
        /// </summary>
        public async Task<DralalioSearchLogicResult> SearchAsync(string searchText)
        {
            var searchResult = new DralalioSearchLogicResult();
            App.Logger().Trace($"Searching Dralalio [{searchText}]...");

            if (_connectivity.IsConnected)
            {
                App.Logger().Trace($"... from api ...");

                // The search text is passed as given; null or empty handling is left to the API
                // layer.
                var apiResult = await _api.SearchAsync(searchText);

                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    foreach (var dto in apiResult.Artists)
                    {
                        var artist = _parsingService.ParseArtist(dto);
                        searchResult.Payload.Artists.Add(artist);
                    }

                    foreach (var dto in apiResult.Albums)
                    {
                        var album = _parsingService.ParseAlbum(dto);
                        searchResult.Payload.Albums.Add(album);
                    }
                    foreach (var dto in apiResult.Songs)
                    {
                        var song = _parsingService.ParseSong(dto);
                        searchResult.Payload.Songs.Add(song);
                    }
                }
                else
                {
                    // Unlike the other unlocked calls, a failed authenticated check here is not
                    // logged, only recorded on the result.
                    searchResult.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Trace($"... no search result - user is offline");

                searchResult.Fail("No Connectivity");
            }

            return searchResult;
        }

        /// <summary>
        /// The flag is forwarded to the API; the four payload lists are then filled in the order
        /// artists, albums, top songs, new releases.
        /// </summary>
        public async Task<DralalioDiscoveryLogicResult> DiscoverAsync(bool onlyIncludeSongsWithCharts)
        {
            var discoverResult = new DralalioDiscoveryLogicResult();
            App.Logger().Trace($"Calling Dralalio Discovery...");

            if (_connectivity.IsConnected)
            {
                App.Logger().Trace($"... from api ...");

                var apiResult = await _api.DiscoverAsync(onlyIncludeSongsWithCharts);

                if (apiResult.Type == ApiResultType.Authenticated)
                {
                    foreach (var dto in apiResult.TopArtists)
                    {
                        var artist = _parsingService.ParseArtist(dto);
                        discoverResult.Payload.TopArtists.Add(artist);
                    }

                    foreach (var dto in apiResult.TopAlbums)
                    {
                        var album = _parsingService.ParseAlbum(dto);
                        discoverResult.Payload.TopAlbums.Add(album);
                    }

                    foreach (var dto in apiResult.TopSongs)
                    {
                        var song = _parsingService.ParseSong(dto);
                        discoverResult.Payload.TopSongs.Add(song);
                    }

                    // New releases reuse the song parser, so they carry the same model type as the
                    // top songs list.
                    foreach (var dto in apiResult.NewReleases)
                    {
                        var song = _parsingService.ParseSong(dto);
                        discoverResult.Payload.NewReleases.Add(song);
                    }
                }
                else
                {
                    discoverResult.Fail(apiResult.Message);
                }
            }
            else
            {
                App.Logger().Trace($"... user is offline");

                discoverResult.Fail("No Connectivity");
            }

            return discoverResult;
        }

        /// <summary>
        /// Holds the shared semaphore for the whole call, including the network round trip, so a
        /// second browse request waits until this one finishes or throws.
        /// </summary>
        public async Task<ArtistListResult> GetArtistsAsync(string searchText, int pageNumber, SearchOrder searchOrder)
        {
            // ConfigureAwait(false) means the rest of the method may resume on a thread-pool
            // thread, so nothing after this point should touch UI state.
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var artistListResult = new ArtistListResult();
                App.Logger().Trace($"Fetching Artists [{searchText}] page[{pageNumber}]...");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetArtistsAsync(searchText, pageNumber, searchOrder);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        // Browse analytics fire only for the first page, so scrolling through
                        // later pages of the same query, for example pages 2 and 3, records one
                        // browse event rather than three.
                        if (pageNumber == 1)
                        {
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Artists, searchText);
                        }

                        foreach (var dto in apiResult.Artists)
                        {
                            var artist = _parsingService.ParseArtist(dto);
                            artistListResult.Payload.Add(artist);
                        }
                        // Paging values are taken from the API reply rather than echoed from the
                        // request, so the caller sees the page the server actually returned.
                        artistListResult.PageNumber = apiResult.PageNumber;
                        artistListResult.TotalPages = apiResult.TotalPages;
                        artistListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        artistListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Artists - user is offline");

                    artistListResult.Fail("No Connectivity");
                }

                return artistListResult;
            }
            finally
            {
                // Released in finally so that an exception from the API or parser cannot leave the
                // semaphore held and block every later locked call.
                _mutex.Release();
            }
        }

        /// <summary>
        /// The optional artist ID narrows the album query; null passes no artist filter down to the
        /// API.
        /// </summary>
        public async Task<AlbumListResult> GetAlbumsAsync(string searchText, int pageNumber, SearchOrder searchOrder, int? artistID = null)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var albumListResult = new AlbumListResult();
                App.Logger().Trace($"Fetching Albums [{searchText}][{artistID}]...");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetAlbumsAsync(searchText, pageNumber, searchOrder, artistID);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        if (pageNumber == 1)
                        {
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Albums, searchText);
                        }

                        foreach (var dto in apiResult.Albums)
                        {
                            var album = _parsingService.ParseAlbum(dto);
                            albumListResult.Payload.Add(album);
                        }
                        albumListResult.PageNumber = apiResult.PageNumber;
                        albumListResult.TotalPages = apiResult.TotalPages;
                        albumListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        albumListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Albums - user is offline");

                    albumListResult.Fail("No Connectivity");
                }

                return albumListResult;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Builds the album detail directly from the API reply instead of through the parsing
        /// service, mapping each song field by field.
        /// </summary>
        public async Task<AlbumDetailResult> GetAlbumDetailAsync(int albumID)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var albumDetailResult = new AlbumDetailResult();
                App.Logger().Trace($"Fetching Album Detail [{albumID}]...");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetAlbumDetailAsync(albumID);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        // Album-level fields are copied one to one; the album ID comes from the
                        // reply, not from the requested albumID.
                        var album = new AlbumDetail
                        {
                            Artist = apiResult.Artist,
                            ArtistBio = apiResult.ArtistBio,
                            ID = apiResult.AlbumID,
                            ImageURLFull = apiResult.ImageURLFull,
                            ImageURLThumb = apiResult.ImageURLThumb,
                            Title = apiResult.Title
                        };

                        // Songs keep the API order and their Order value, so track numbering is
                        // whatever the server sends.
                        foreach (var song in apiResult.Songs)
                        {
                            var albumSong = new AlbumSong
                            {
                                SongID = song.SongID,
                                Duration = song.Duration,
                                Order = song.Order,
                                Title = song.Title,
                                HasChartAvailable = song.HasChartAvailable,
                                ShowPlaceholder = song.ShowPlaceholder,
                                OriginalKeyID = song.OriginalKeyID,
                                OriginalKey = song.OriginalKey,
                                Bpm = song.Bpm,
                                TimeSignature = song.TimeSignature,
                            };

                            // Status is converted by name, so a DTO status whose text matches no
                            // SongStatus member leaves the default status. That status then feeds
                            // the placeholder rule below, which can only turn the DTO's
                            // ShowPlaceholder on, never off: it becomes true when there is no
                            // chart, the status is not Released, or there is no account or no
                            // active subscription. For example, a released song with a chart for a
                            // non-subscriber still shows a placeholder.
                            if (System.Enum.TryParse(song.Status.ToString(), out SongStatus status))
                            {
                                albumSong.Status = status;
                            }
                            // as DtoParsingService.ParseSong does for songs
                            albumSong.ShowPlaceholder |= !albumSong.HasChartAvailable || albumSong.Status != SongStatus.Released
                                || _accountProvider.CurrentAccount?.SubscriptionState.HasActiveSubscription() != true;

                            // A null language list fails the lifted Count comparison and is
                            // skipped, and null entries inside the list are skipped one by one.
                            if (song.Languages?.Count > 0)
                            {
                                foreach (var lang in song.Languages)
                                {
                                    if (lang != null)
                                    {
                                        var language = _parsingService.ParseSongLanguage(lang);
                                        albumSong.Languages.Add(language);
                                    }
                                }
                            }
                            album.Songs.Add(albumSong);
                        }

                        // The payload is set only on the authenticated path, so failed results
                        // leave it at whatever the result type initialises it to.
                        albumDetailResult.Payload = album;
                    }
                    else
                    {
                        albumDetailResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Album - user is offline");

                    albumDetailResult.Fail("No Connectivity");
                }

                return albumDetailResult;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Every filter is forwarded unchanged to the API; null IDs mean no filter on that
        /// dimension, and onlySongsWithCharts limits the server query rather than filtering
        /// locally.
        /// </summary>
        public async Task<DralalioSongListResult> GetSongsAsync(string searchText, int pageNumber, SearchOrder sortType, bool onlySongsWithCharts, int? artistID = null, int? albumID = null, int? themeID = null, int? genreID = null)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var songListResult = new DralalioSongListResult();
                App.Logger().Trace($"Fetching Songs [{searchText}]artist[{artistID}]album[{albumID}]theme[{themeID}]genre[{genreID}]...");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");
                    var apiResult = await _api.GetSongsAsync(searchText, pageNumber, sortType, onlySongsWithCharts, artistID, albumID, themeID, genreID);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        if (pageNumber == 1)
                        {
                            // Tracked under the Songs source with the raw search text; the artist,
                            // album, theme and genre filters are not part of the event.
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Songs, searchText);
                        }

                        foreach (var dto in apiResult.Songs)
                        {
                            var song = _parsingService.ParseSong(dto);
                            songListResult.Payload.Add(song);
                        }
                        songListResult.PageNumber = apiResult.PageNumber;
                        songListResult.TotalPages = apiResult.TotalPages;
                        songListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        songListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Songs - user is offline");

                    songListResult.Fail("No Connectivity");
                }

                return songListResult;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Same locked, paged flow as the other browse methods, without a sort order parameter.
        /// </summary>
        public async Task<ThemeListResult> GetThemesAsync(string searchText, int pageNumber)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var themeListResult = new ThemeListResult();
                App.Logger().Trace($"Fetching Themes [{searchText}]... page[{pageNumber}]");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetThemesAsync(searchText, pageNumber);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        if (pageNumber == 1)
                        {
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Themes, searchText);
                        }

                        foreach (var dto in apiResult.Themes)
                        {
                            var theme = _parsingService.ParseTheme(dto);
                            themeListResult.Payload.Add(theme);
                        }

                        themeListResult.PageNumber = apiResult.PageNumber;
                        themeListResult.TotalPages = apiResult.TotalPages;
                        themeListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        themeListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Themes - user is offline");

                    themeListResult.Fail("No Connectivity");
                }

                return themeListResult;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Mirrors GetThemesAsync for genres, including first-page analytics and copying of paging
        /// fields.
        /// </summary>
        public async Task<GenreListResult> GetGenresAsync(string searchText, int pageNumber)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var genreListResult = new GenreListResult();
                App.Logger().Trace($"Fetching Genres [{searchText}]... page[{pageNumber}]");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetGenresAsync(searchText, pageNumber);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        if (pageNumber == 1)
                        {
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Genres, searchText);
                        }

                        foreach (var dto in apiResult.Genres)
                        {
                            var genre = _parsingService.ParseGenre(dto);
                            genreListResult.Payload.Add(genre);
                        }
                        genreListResult.PageNumber = apiResult.PageNumber;
                        genreListResult.TotalPages = apiResult.TotalPages;
                        genreListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        genreListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no Genres - user is offline");

                    genreListResult.Fail("No Connectivity");
                }

                return genreListResult;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Returns true whenever the app was online and the call completed, even if the reply was
        /// not Authenticated and nothing was updated; false means offline or an exception.
        /// </summary>
        public async Task<bool> RefreshAccountInfoAsync()
        {
            // The old subscription state is captured before the call so it can be compared with
            // the server's state afterwards.
            var subscription = _accountProvider.CurrentAccount.SubscriptionState;
            try
            {
                // Connectivity is read from App.Connectivity here, not from the injected
                // connectivity service used by the other methods.
                if (App.Connectivity.IsConnected)
                {
                    App.Logger().Trace($"Refreshing Account Information...");

                    var result = await _api.GetSubscriptionInfoAsync();

                    // The new state is built from the reply before the result type is checked, but
                    // it is used only on the authenticated path.
                    var newState = ChartBuilderAppSubscriptionState.FromResultDTO(result);

                    if (result.Type == ApiResultType.Authenticated)
                    {
                        // Organisation owner IDs are rewritten only when the account-level owner
                        // has changed; otherwise the per-organisation values are left as they are.
                        if (_accountProvider.CurrentAccount.OrgOwnerUserID != result.OrgOwnerUserID)
                        {
                            _accountProvider.CurrentAccount.OrgOwnerUserID = result.OrgOwnerUserID;

                            _accountProvider.CurrentAccount.SelectedOrganization.OwnerUserID = result.OrgOwnerUserID;

                            foreach (var org in _accountProvider.CurrentAccount.AvailableOrganizations)
                            {
                                // Each available organisation is matched by CustomerID to ID; one
                                // with no match in the reply gets owner 0, so an organisation
                                // missing from the server list loses its owner value.
                                org.OwnerUserID = result.Organizations.FirstOrDefault(o => o.CustomerID == org.ID)?.OwnerUserID ?? 0;
                            }
                        }

                        // Country, admin, restriction, role and internal-user flags are refreshed
                        // on every authenticated reply, whether or not anything changed.
                        _accountProvider.CurrentAccount.UpdateInfo(
                            result.CountryID,
                            result.IsAdmin,
                            result.IsRestricted,
                            result.UserRole,
                            result.IsInternalUser);

                        // The subscription is replaced only when the states differ by Equals, so
                        // an unchanged subscription does not trigger an update.
                        if (!newState.Equals(subscription))
                        {
                            App.Logger().Trace($"The subscription changed. Updating the account");

                            _accountProvider.CurrentAccount.UpdateSubscription(newState);
                        }

                        // Saved on every authenticated reply with notifyAccountChange false, so
                        // the new data is stored but account change listeners are not told.
                        await _accountProvider.SaveAsync(_accountProvider.CurrentAccount, notifyAccountChange: false);

                    }
                    return true;
                }
                App.Logger().Trace($"Could not update account info. The app is offline");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, including one from saving, is logged and swallowed, and the
                // method falls through to return false.
                App.Logger().Error(ex, $"error getting subscription account info from api. Likely Account got reset for expired authentication");
            }

            return false;
        }

        /// <summary>
        /// The filter type is passed to the API alongside the search text and order; results are
        /// library-specific models rather than general song models.
        /// </summary>
        public async Task<LibraryListResult> GetLibrarySongsAsync(string searchText, int pageNumber, SearchOrder searchOrder, LibraryFilterType filter)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var libraryListResult = new LibraryListResult();
                App.Logger().Trace($"Fetching Library [{searchText}] page[{pageNumber}]...");

                if (_connectivity.IsConnected)
                {
                    App.Logger().Trace($"... from api ...");

                    var apiResult = await _api.GetLibraryAsync(searchText, pageNumber, searchOrder, filter);

                    if (apiResult.Type == ApiResultType.Authenticated)
                    {
                        if (pageNumber == 1)
                        {
                            ChartBuilderEvents.TrackSongsBrowse(SongsBrowseSource.Library, searchText);
                        }

                        foreach (var dto in apiResult.Songs)
                        {
                            // Uses the library parser instead of ParseSong, so library entries go
                            // through a separate DTO mapping.
                            var song = _parsingService.ParseLibrarySong(dto);
                            libraryListResult.Payload.Add(song);
                        }
                        libraryListResult.PageNumber = apiResult.PageNumber;
                        libraryListResult.TotalPages = apiResult.TotalPages;
                        libraryListResult.TotalRecords = apiResult.TotalRecords;
                    }
                    else
                    {
                        libraryListResult.Fail(apiResult.Message);
                    }
                }
                else
                {
                    App.Logger().Trace($"... no library songs - user is offline");

                    libraryListResult.Fail("No Connectivity");
                }

                return libraryListResult;
            }
            finally
            {
                _mutex.Release();
            }
        }
    }
}
