/*
 * Drives a tabbed browse screen whose first tab is this view model itself, showing discovery lists
 * and a combined song, artist and album search, while the other six tabs are child browse view
 * models. The children sit in _browseTabViewModels in the same order as the titles built by
 * LoadBrowseTabOptions, and SelectedTabIndex indexes that list. Changing the tab marks the chosen
 * view model active and the rest inactive, then initializes it with arguments built from the
 * shared search text. SearchAsync sends a query either to SearchAllAsync or to the active child.
 * Messenger handlers reset the tab, reload localized titles, or clear top songs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using AppResources = ChartBuilder.Core.Resources.AppResources;
using SongBrowsePageNavigationArgs = ChartBuilder.XForms.Pages.SongBrowsePageNavigationArgs;

namespace ChartBuilder.XForms.ViewModels
{
	public class BrowseViewModel : BrowseViewModelBase
	{
		private readonly IDralalioService _dralalioService;
		/// <summary>
		/// Holds the last text given to SearchAsync so that a tab activated later starts with the
		/// same query; HandleResetBrowsePageMessage clears it.
		/// </summary>
		private string _searchForAllTabsText;
		/// <summary>
		/// Holds tab view models by position, mirroring the titles in LoadBrowseTabOptions;
		/// SelectedTabIndex must stay within its seven entries or indexing throws.
		/// </summary>
		private List<IBrowseViewModel> _browseTabViewModels;
		private int _selectedTabIndex;
		private List<Song> _topSongs;
		private List<Song> _newReleases;
		private List<Genre> _topGenres;
		private List<Theme> _topThemes;
		private List<Album> _topAlbums;
		private List<Artist> _topArtists;
		private List<Song> _songsResults;
		private List<Artist> _artistResults;
		private List<Album> _albumsResults;
		private ObservableCollection<ISelectableOption> _browseTabOptions;

	    public BrowseViewModel(IDralalioService dralalioService, IArtistBrowseViewModel artistBrowseViewModel, 
			IAlbumBrowseViewModel albumBrowseViewModel)
	    {
	        _dralalioService = dralalioService;
	        ArtistBrowseViewModel = artistBrowseViewModel;
            AlbumBrowseViewModel = albumBrowseViewModel;
			// GetInstanceWithoutCaching returns a new instance on each call, so the two song lists
			// and the themes and genres tabs are separate objects; ActivateSelectedViewModel and
			// the ShowAll methods tell them apart by reference.
			SongBrowseViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISongBrowseListViewModel>();
            NewReleasesViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISongBrowseListViewModel>();
            ThemesViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IThemeGenreBrowseViewModel>();
            GenresViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IThemeGenreBrowseViewModel>();

            _browseTabViewModels = new List<IBrowseViewModel>
			{
				this, // Song search tab
				SongBrowseViewModel, // All songs tab
				ArtistBrowseViewModel, // All artists tab
				AlbumBrowseViewModel, // All albums tab
                NewReleasesViewModel, // New releases tab
				ThemesViewModel, // Themes tab
				GenresViewModel // Genres tab
			};

	        AddSongCommand = new RelayCommand<Song>(AddSong);
	        PreviewSongChartCommand = new RelayCommand<Song>(async song => await PreviewSongChartAsync(song), PreviewSongChartCommandCanExecute);
            AllSongsCommand = new RelayCommand(ShowAllSongs);
            AllNewReleasesCommand = new RelayCommand(ShowAllNewReleases);
            AllGenresCommand = new RelayCommand(ShowAllGenres);
            AllThemesCommand = new RelayCommand(ShowAllThemes);
            AllAlbumsCommand = new RelayCommand(ShowAllAlbums);
            AllArtistsCommand = new RelayCommand(ShowAllArtists);
            SubcategoryTappedCommand = new RelayCommand<Subcategory>(GoToSubcategory);

            // Builds the tab titles before the locale handler is registered, so BrowseTabOptions
            // is never null once construction ends.
            LoadBrowseTabOptions();

            MessengerInstance.Register<ResetBrowsePageMessage>(this, HandleResetBrowsePageMessage);
            MessengerInstance.Register<LocaleChangedMessage>(this, HandleLocaleChangedMessage);
            MessengerInstance.Register<LoggedInMessage>(this, HandleLoggedInMessage);
        }

        /// <summary>
        /// Disables chart preview while _isSongSelected is set; InitializeAsync clears the flag on
        /// every initialization.
        /// </summary>
        private bool PreviewSongChartCommandCanExecute(Song arg)
	    {
	        return !_isSongSelected;
	    }

	    public ISongBrowseListViewModel SongBrowseViewModel { get; }

        public ISongBrowseListViewModel NewReleasesViewModel { get; }

        public IArtistBrowseViewModel ArtistBrowseViewModel { get; }

	    public IAlbumBrowseViewModel AlbumBrowseViewModel { get; }

	    public IThemeGenreBrowseViewModel ThemesViewModel { get; }

	    public IThemeGenreBrowseViewModel GenresViewModel { get; }

		public ICommand AddSongCommand { get; }

		public ICommand PreviewSongChartCommand { get; }

        public ICommand AllGenresCommand { get; }

        public ICommand AllThemesCommand { get; }

        public ICommand AllSongsCommand { get; }

        public ICommand AllNewReleasesCommand { get; }

        public ICommand AllArtistsCommand { get; }

        public ICommand AllAlbumsCommand { get; }

        public ICommand SubcategoryTappedCommand { get; }

        public List<Song> TopSongs
        {
            get => _topSongs;
            private set
            {
                // Equals on lists compares references, so assigning a new list with identical
                // contents still raises the notification.
                if (Equals(_topSongs, value))
                    return;

                _topSongs = value;
                RaisePropertyChanged(() => TopSongs);
            }
        }

        public List<Song> NewReleases
        {
            get => _newReleases;
            private set
            {
                if (Equals(_newReleases, value))
                    return;

                _newReleases = value;
                RaisePropertyChanged(() => NewReleases);
            }
        }

        public List<Genre> TopGenres
        {
            get => _topGenres;
            private set
            {
                if (Equals(_topGenres, value))
                    return;

                _topGenres = value;
                RaisePropertyChanged(() => TopGenres);
            }
        }

        public List<Theme> TopThemes
        {
            get => _topThemes;
            private set
            {
                if (Equals(_topThemes, value))
                    return;

                _topThemes = value;
                RaisePropertyChanged(() => TopThemes);
            }
        }

		public List<Album> TopAlbums
        {
            get => _topAlbums;
            private set
            {
                if (Equals(_topAlbums, value))
                    return;

                _topAlbums = value;
                RaisePropertyChanged(() => TopAlbums);
            }
        }

		public List<Artist> TopArtists
        {
            get => _topArtists;
            private set
            {
                if (Equals(_topArtists, value))
                    return;

                _topArtists = value;
                RaisePropertyChanged(() => TopArtists);
            }
        }

		public List<Song> SongsResults
        {
            get => _songsResults;
            private set
            {
                // ShowSearchEmptyState is raised alongside each result list because it is computed
                // from all three lists.
                if (Equals(_songsResults, value))
                    return;

                _songsResults = value;
                RaisePropertyChanged(() => ShowSearchEmptyState);
                RaisePropertyChanged(() => SongsResults);
            }
        }

		public List<Artist> ArtistResults
        {
            get => _artistResults;
            private set
            {
                if (Equals(_artistResults, value))
                    return;

                _artistResults = value;
                RaisePropertyChanged(() => ShowSearchEmptyState);
                RaisePropertyChanged(() => ArtistResults);
            }
        }

		public List<Album> AlbumsResults
        {
            get => _albumsResults;
            private set
            {
                if (Equals(_albumsResults, value))
                    return;

                _albumsResults = value;
                RaisePropertyChanged(() => ShowSearchEmptyState);
                RaisePropertyChanged(() => AlbumsResults);
            }
        }

        /// <summary>
        /// True when offline, or when idle with non-blank search text and all three result lists
        /// empty; a null list makes its ?.Count == 0 test false, so before any search has run this
        /// stays false unless offline. Example: 0 songs, 2 artists, 0 albums gives false.
        /// </summary>
        public bool ShowSearchEmptyState => (!IsBusy && !string.IsNullOrWhiteSpace(SearchText)
            && SongsResults?.Count == 0 && ArtistResults?.Count == 0 && AlbumsResults?.Count == 0) || IsOffline;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Setting the current index again does nothing, so the selected tab is not
                // reinitialized.
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
                // Activation happens after the notification, and inside it InitializeAsync is
                // started without being awaited, because a setter cannot await.
                ActivateSelectedViewModel();
            }
        }

        public ObservableCollection<ISelectableOption> BrowseTabOptions
        {
            get => _browseTabOptions;
            private set
            {
                if (Equals(_browseTabOptions, value))
                    return;

                _browseTabOptions = value;
                RaisePropertyChanged(() => BrowseTabOptions);
            }
        }

        public string LoadingAnimationFileName => "chart_loading_animation_light.json";

        /// <summary>
        /// A "SearchText" argument runs the combined search directly and skips the base
        /// initialization; otherwise OverrideInitializeCheck is set when TopSongs is null or empty,
        /// for example after HandleLoggedInMessage cleared it.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
		{
		    _isSongSelected = false;

			if (args != null && args.ContainsKey("SearchText"))
			{
				var searchText = args["SearchText"];
				await SearchAllAsync(searchText);
			}
			else
			{
                OverrideInitializeCheck = TopSongs?.Any() != true;
				await base.InitializeAsync(args);
			}

			// Resyncs the active flags, because a child may have been left active from an earlier
			// visit to the page.
			foreach (var viewModel in _browseTabViewModels)
			{
                // Assign all active flags
			    viewModel.IsActive = viewModel == _browseTabViewModels[SelectedTabIndex];
			}

            // If view model selected is this one, don't do anything
            var selectedViewModel = _browseTabViewModels[SelectedTabIndex];
			if (selectedViewModel == this)
				return;

            // Otherwise, initialize the selected view model
            selectedViewModel.OverrideInitializeCheck = OverrideInitializeCheck;
            await selectedViewModel.InitializeAsync(null);
		}

        /// <summary>
        /// Blank text loads discovery data; otherwise a search runs only when the text differs from
        /// SearchText or loadMore is false. Example: SearchText "rock", called with "rock" and
        /// loadMore true, does nothing.
        /// </summary>
        protected override async Task FetchRecordsAsync(string searchText = null, bool loadMore = true)
		{
            if (string.IsNullOrWhiteSpace(searchText))
			{
				// No search text, load discovery data
				await GetDiscoveryDataAsync();
			}
			else if (SearchText != searchText || !loadMore)
			{
                IsBusy = false;
				await SearchAllAsync(searchText);
			}
		}

		private void HandleResetBrowsePageMessage(ResetBrowsePageMessage message)
		{
			// Clears the shared text first so returning to tab 0 does not carry an old query into
			// other tabs.
			_searchForAllTabsText = null;
			SearchText = null;
			RaisePropertyChanged(() => SearchText); // the search bar may still hold text searched on another tab
			// Triggers activation only when the index was not already 0.
			SelectedTabIndex = 0;
		}

		private async void HandleLocaleChangedMessage(LocaleChangedMessage message)
		{
            // Rebuilds the titles so they are read again from resources in the new language, then
            // reloads discovery data, which may also be localized.
            LoadBrowseTabOptions();
			await GetDiscoveryDataAsync();
		}

        private void HandleLoggedInMessage(LoggedInMessage message) => TopSongs = null; // Clear top songs so they are loaded again

        private void ActivateSelectedViewModel()
		{
			// When this view model is selected, the call below runs this InitializeAsync with a
			// "SearchText" key even if the shared text is null, which clears the three result
			// lists through SearchAllAsync.
			var selectedViewModel = _browseTabViewModels[SelectedTabIndex];
			foreach (var viewModel in _browseTabViewModels)
			{
				viewModel.IsActive = viewModel == selectedViewModel;
			}

			var args = new Dictionary<string, string> { { "SearchText", _searchForAllTabsText } };
			// The new releases tab reuses the song list view model, so it is set apart by ordering
			// on date added and keeping only songs with charts.
			if (selectedViewModel == NewReleasesViewModel)
			{
				args.Add("SearchOrder", SearchOrder.DateAdded.ToString());
			    args.Add("IncludeOnlySongsWithCharts", "True");
			}
			// Themes and genres share one view model type, so the mode argument tells each
			// instance which set of tiles to load.
			if (selectedViewModel == ThemesViewModel || selectedViewModel == GenresViewModel)
			{
				var mode = selectedViewModel == ThemesViewModel
					? ThemeGenreBrowseViewModel.TileBrowseSubcategoryMode.Themes
					: ThemeGenreBrowseViewModel.TileBrowseSubcategoryMode.Genres;

				args.Add("Mode", mode.ToString());
			}
			selectedViewModel.InitializeAsync(args);
		}

		private async Task GetDiscoveryDataAsync()
		{
			// On a failed result the four lists keep their previous values rather than being
			// cleared.
			var discoveryResult = await _dralalioService.DiscoverAsync(true);
			if (discoveryResult.IsSuccess)
			{
				this.TopSongs = discoveryResult.Payload.TopSongs;
				this.NewReleases = discoveryResult.Payload.NewReleases;
				this.TopArtists = discoveryResult.Payload.TopArtists;
				this.TopAlbums = discoveryResult.Payload.TopAlbums;
			}
		}

		public override async Task SearchAsync(string searchText)
		{
			// Stores the text before routing so that a tab switched to later receives this query
			// through ActivateSelectedViewModel.
			_searchForAllTabsText = searchText;
			if(IsActive)
			{
				await SearchAllAsync(searchText);
			}
			else
			{
				// When another tab is selected, the query goes to it only if it is flagged active;
				// otherwise only the stored text is updated.
				var selectedViewModel = _browseTabViewModels[SelectedTabIndex];
				if (selectedViewModel.IsActive)
				{
					await selectedViewModel.SearchAsync(searchText);
				}
			}
		}

		private async Task SearchAllAsync(string searchText)
        {
            // A call made while a fetch is running is dropped, not queued, so its text is not
            // applied until a later search.
            if (!CanFetchRecords)
            {
                // Only allow one search at a time
                return;
            }

            await RunIsBusyTaskAsync(async () =>
			{
				// Results are replaced with empty lists before the request, so old results vanish
				// at once and a failed or empty search leaves empty lists instead of stale ones.
				SongsResults = new List<Song>();
				ArtistResults = new List<Artist>();
				AlbumsResults = new List<Album>();

				SearchText = searchText;

				// Null or empty text skips the service call, leaving the three empty lists in
				// place.
				if (!string.IsNullOrEmpty(searchText))
				{
					var searchResult = await _dralalioService.SearchAsync(searchText);
					if (searchResult.IsSuccess)
					{
						SongsResults = searchResult.Payload.Songs;
						AlbumsResults = searchResult.Payload.Albums;
						ArtistResults = searchResult.Payload.Artists;
					}
				}
			});

			// Raised again after the busy task finishes, because the property also reads IsBusy
			// and the list setters notified while the search was still running.
			RaisePropertyChanged(() => ShowSearchEmptyState);
		}

		private void AddSong(Song song)
		{
			// Sends the song as a request through the app messenger; this view model does not
			// change any setlist itself.
			App.Messenger.Send(new AddSongToSetlistRequestMessage(song));
		}

	    private void LoadBrowseTabOptions()
	    {
	        // Titles follow the order of _browseTabViewModels, with "All" preselected; a whole new
	        // collection is built each time so rebinding picks up the current language.
	        BrowseTabOptions = new ObservableCollection<ISelectableOption>
	        {
	            new SelectableOption { Title = AppResources.AllText, IsSelected = true },
	            new SelectableOption { Title = AppResources.TopSongsText },
	            new SelectableOption { Title = AppResources.ArtistsText },
	            new SelectableOption { Title = AppResources.AlbumsText },
	            new SelectableOption { Title = AppResources.NewReleasesText },
	            new SelectableOption { Title = AppResources.ThemesText },
	            new SelectableOption { Title = AppResources.GenresText },
	        };
        }

		private async void GoToSubcategory(Subcategory subcategory)
		{
            // Artists and albums open their own pages, genres and themes share the song browse
            // page, and any other type shows a placeholder dialog.
            switch (subcategory.SubcategoryType)
            {
                case SubcategoryType.Artists:
                    await ViewArtistAsync(subcategory);
                    break;

                case SubcategoryType.Albums:
                    await ViewAlbumAsync(subcategory);
                    break;

                case SubcategoryType.Genres:
				case SubcategoryType.Themes:
                    await ViewGenreOrThemeAsync(subcategory);
                    break;

                default:
                    await App.UserNotifier.ShowNotificationDialogAsync("Subcategory browse coming soon!", "");
                    break;
            }
		}

		private async Task ViewGenreOrThemeAsync(Subcategory subcategory)
		{
			// Any type other than Genres maps to Themes, which holds because only those two types
			// reach this method.
			var songBrowseMode = subcategory.SubcategoryType == SubcategoryType.Genres
				? SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Genres
				: SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Themes;

			var args = new SongBrowsePageNavigationArgs(songBrowseMode, subcategory.ID, subcategory.Name).ToNavigationArgs();
			await FormsApp.Navigation.NavigateToAsync("songBrowse", args);
		}

		private async Task ViewArtistAsync(Subcategory artist)
		{
			if (artist == null) return;

			// Passes ID, name and full-size image URL so the artist page can show a header before
			// loading more.
			var args = new ArtistPageNavigationArgs(artist.ID, artist.Name, artist.ImageUrlFull).ToNavigationArgs();
			await FormsApp.Navigation.NavigateToAsync("artist", args);
		}

		private async Task ViewAlbumAsync(Subcategory subcategory)
		{
			// The cast requires the Subcategory to be an Album instance; a null passes through the
			// cast and is skipped by the check below.
			var album = (Album)subcategory;
			if (album != null)
			{
				var args = new AlbumPageNavigationArgs(album.ID).ToNavigationArgs();
				await FormsApp.Navigation.NavigateToAsync("album", args);
			}
		}

		private void ShowAllArtists()
		{
			// Looks up the tab position by reference so these methods keep working if the list
			// order changes; the setter then activates and initializes that tab.
			SelectedTabIndex = _browseTabViewModels.IndexOf(ArtistBrowseViewModel);
		}

		private void ShowAllAlbums()
		{
			SelectedTabIndex = _browseTabViewModels.IndexOf(AlbumBrowseViewModel);
		}

		private void ShowAllThemes()
		{
			SelectedTabIndex = _browseTabViewModels.IndexOf(ThemesViewModel);
		}

		private void ShowAllGenres()
		{
			SelectedTabIndex = _browseTabViewModels.IndexOf(GenresViewModel);
		}

		private void ShowAllSongs()
		{
			SelectedTabIndex = _browseTabViewModels.IndexOf(SongBrowseViewModel);
		}

	    private void ShowAllNewReleases()
	    {
	        SelectedTabIndex = _browseTabViewModels.IndexOf(NewReleasesViewModel);
        }

	}
}
