/*
 * Lists songs from the Dralalio service, optionally filtered to one theme or genre category, and
 * lets the user add a song to a setlist, open its artist or switch the display mode.
 * InitializeAsync reads the navigation arguments into private fields, sets the page title and then
 * awaits the base browse class. FetchRecordsAsync, overridden from that base, queries with the
 * search text and the inherited PageNumber. It either starts a fresh Songs collection or appends
 * to the current one for load-more, adding items on the main thread. ResetAsync clears the
 * category so a later initialization without CategoryID starts unfiltered.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.XForms.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Pages;

namespace ChartBuilder.XForms.ViewModels
{
    public class SongBrowseViewModel : BrowseViewModelBase, ISongBrowseListViewModel
    {
        #region Variables

        private ObservableCollection<Song> songs;
        private readonly IDralalioService _dralalioService;

        private int _categoryID;
        private string _categoryName;
        /// <summary>
        /// Subcategory mode from navigation; it decides whether _categoryID is sent to the service
        /// as a theme filter, a genre filter or neither.
        /// </summary>
        private SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode _browseMode;
        private SearchOrder _searchOrder;
        private bool _includeSongsWithCharts;
        /// <summary>
        /// Display mode exposed through BrowseMode and changed by ToggleBrowseModeCommand; it is
        /// separate from _browseMode.
        /// </summary>
        private BrowseMode browseMode;
        private string pageTitle;
        #endregion

        #region Ctor
        public SongBrowseViewModel(IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;

            // Relevance stays the order until a SearchOrder navigation argument replaces it.
            _searchOrder = SearchOrder.Relevance;

            Songs = new ObservableCollection<Song>();

            AddToSetlistCommand = new RelayCommand<Song>(AddToSetlist);
            PreviewSongChartCommand = new RelayCommand<Song>(async song => await PreviewSongChartAsync(song));
            ViewArtistCommand = new RelayCommand<Artist>(async artist => await ViewArtistAsync(artist));
            ToggleBrowseModeCommand = new RelayCommand<BrowseMode>(ToggleBrowseMode);
        }
        #endregion

        #region Commands
        public ICommand AddToSetlistCommand { get; }
        public ICommand PreviewSongChartCommand { get; }
        public ICommand ViewArtistCommand { get; }
        public ICommand ToggleBrowseModeCommand { get; }
        #endregion

        #region Properties
        public ObservableCollection<Song> Songs
        {
            get => songs;
            set
            {
                if (object.Equals(songs, value))
                    return;
                songs = value;
                RaisePropertyChanged();
            }
        }

        public BrowseMode BrowseMode
        {
            get => browseMode;
            set
            {
                if (browseMode == value)
                    return;

                browseMode = value;
                RaisePropertyChanged();
            }
        }
        public string PageTitle
        {
            get => pageTitle;
            private set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                    return;

                pageTitle = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Methods

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            // The category is cleared on every initialization, so a filter from an earlier
            // navigation does not carry into one that has no CategoryID.
            _categoryID = 0;
            _categoryName = null;

            if (args != null)
            {
                if (args.ContainsKey("Mode"))
                {
                    // A value that fails to parse yields the enum's default, which still
                    // overwrites the previous _browseMode.
                    Enum.TryParse(args["Mode"], out SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode mode);
                    _browseMode = mode;
                }
                if (args.ContainsKey("IncludeOnlySongsWithCharts"))
                {
                    bool.TryParse(args["IncludeOnlySongsWithCharts"], out bool includeSongsWithCharts);
                    _includeSongsWithCharts = includeSongsWithCharts;
                }
                if (args.ContainsKey("CategoryID"))
                {
                    // When CategoryID is present, CategoryName must also be in args, since it is
                    // read through the indexer without a check; an unparsable ID leaves
                    // _categoryID at 0.
                    int.TryParse(args["CategoryID"], out _categoryID);
                    _categoryName = args["CategoryName"];
                }
                if(args.ContainsKey("SearchOrder"))
                {
                    Enum.TryParse(args["SearchOrder"], out SearchOrder searchOrder);
                    _searchOrder = searchOrder;
                }
            }

            // A plain browse with no category name shows the generic songs text, while a genre or
            // theme tap shows that category's name.
            PageTitle = string.IsNullOrEmpty(_categoryName) ? Core.Resources.AppResources.SongsText : _categoryName;

            // The flag is only raised here, never cleared: a null or empty Songs forces it true,
            // and an earlier true value is kept.
            if (!OverrideInitializeCheck)
                OverrideInitializeCheck = (Songs == null || !Songs.Any());

            await base.InitializeAsync(args);
        }

        public override async Task ResetAsync()
        {
            await base.ResetAsync();

            // The category fields are cleared only after the base reset has completed.
            _categoryID = 0;
            _categoryName = null;
        }


        protected override async Task FetchRecordsAsync(string searchText, bool loadMore = false)
        {
            App.Logger().Trace($"Fetching Song Browse [{_browseMode.ToString()}] list... page[{this.PageNumber}]");

            // A new search replaces the collection instance and raises a Songs change; load-more
            // keeps the instance and appends to it.
            if (!loadMore)
            {
                Songs = new ObservableCollection<Song>();
            }

            // At most one ID is set. In Themes mode with category 12, themeID is 12 and genreID is
            // null; in a mode that is neither Themes nor Genres, both are null and the query is
            // unfiltered.
            int? themeID = _browseMode == SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Themes ? (int?)_categoryID : null;
            int? genreID = _browseMode == SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Genres ? (int?)_categoryID : null;

            DralalioSongListResult songsResult = await _dralalioService.GetSongsAsync(searchText, PageNumber, _searchOrder, _includeSongsWithCharts, 
                themeID: themeID, genreID: genreID);

            // On failure TotalPages and Songs are left as they were, so a fresh search that fails
            // shows an empty list.
            if (songsResult.IsSuccess)
            {
                TotalPages = songsResult.TotalPages;

                // Songs is bound to the UI, so items are added on the main thread; this may run
                // after the method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (Song song in songsResult.Payload)
                    {
                        Songs.Add(song);
                    }
                });
            }
        }

        private async Task ViewArtistAsync(Artist artist)
        {
            // A null artist does nothing.
            if (artist != null)
            {
                Dictionary<string, string> args = new ArtistPageNavigationArgs(artist.ID, artist.Name, artist.ImageUrlFull).ToNavigationArgs();
                await FormsApp.Navigation.NavigateToAsync("artist", args);
            }
        }

        private void AddToSetlist(Song song)
        {
            // The song is sent as a messenger request, so whichever subscriber handles
            // AddSongToSetlistRequestMessage does the actual adding.
            App.Messenger.Send(new AddSongToSetlistRequestMessage(song));
        }

        private void ToggleBrowseMode(BrowseMode browseMode)
        {
            BrowseMode = browseMode;
        }

        #endregion
    }
}
