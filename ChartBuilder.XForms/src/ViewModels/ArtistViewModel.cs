/*
 * Drives an artist detail page with two tabs, one listing the artist's songs and one the artist's
 * albums, and each list is paged separately from the Dralalio service. InitializeAsync reads the
 * artist from the navigation arguments before the base class runs, and FetchRecordsAsync reloads
 * page one of both lists at once. Each FetchMore command requests the next page of one list,
 * guarded by that list's page counter, total and in-flight flag. Results are applied to the bound
 * collections on the main thread, and the remaining commands either publish an add-to-setlist
 * request or open the album page.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class ArtistViewModel : BrowseViewModelBase, IArtistViewModel
    {
        private readonly IDralalioService _dralalioService;

        public ArtistViewModel(IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;
            // Totals start at int.MaxValue so the last-page check in the fetch methods can't match
            // before a first response has reported the real page count.
            _totalAlbumPages = int.MaxValue;
            _totalSongPages = int.MaxValue;
            _songPageNumber = 1;
            _albumPageNumber = 1;
            AddToSetlistCommand = new RelayCommand<Song>(AddToSetlist);
            PreviewSongChartCommand = new RelayCommand<Song>(async song => await PreviewSongChartAsync(song));
            ViewAlbumCommand = new RelayCommand<Album>(async album => await ViewAlbumAsync(album));
            FetchMoreSongsCommand = new RelayCommand(FetchMoreSongsForArtist);
            FetchMoreAlbumsCommand = new RelayCommand(FetchMoreAlbumsForArtist);
            Songs = new ObservableCollection<Song>();
            Albums = new ObservableCollection<Album>();
            // The order here matches SelectedTabIndex: index 0 is Songs, which is selected at
            // start, and index 1 is Albums.
            TabOptions = new List<ISelectableOption>
            {
                new SelectableOption
                {
                    Title = AppResources.SongsText,
                    IsSelected = true
                },
                new SelectableOption
                {
                    Title = AppResources.AlbumsText
                }
            };
        }
        private int _artistID;
        private int _totalSongPages;
        private int _totalAlbumPages;
        private int _songPageNumber;
        private int _albumPageNumber;

        public List<ISelectableOption> TabOptions { get; }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                // Both tab flags are derived from this index, so they have to be announced
                // whenever it changes.
                RaisePropertyChanged(() => IsShowingSongsList);
                RaisePropertyChanged(() => IsShowingAlbumsList);
                RaisePropertyChanged();
            }
        }
        private int _selectedTabIndex;

        public bool IsShowingSongsList => SelectedTabIndex == 0;

        public bool IsShowingAlbumsList => SelectedTabIndex == 1;

        public ICommand AddToSetlistCommand { get; }

        public ICommand PreviewSongChartCommand { get; }

        public ICommand ViewAlbumCommand { get; }

        public ICommand FetchMoreSongsCommand { get; }

        public ICommand FetchMoreAlbumsCommand { get; }

        public string ArtistName
        {
            get => _artistName;
            private set
            {
                if (string.Equals(_artistName, value)) return;
                _artistName = value;
                RaisePropertyChanged();
            }
        }
        private string _artistName;

        public string ArtistImageUrl
        {
            get => _artistImageUrl;
            private set
            {
                if (string.Equals(_artistImageUrl, value)) return;
                _artistImageUrl = value;
                RaisePropertyChanged();
            }
        }
        private string _artistImageUrl;

        public ObservableCollection<Song> Songs
        {
            get => _songs;
            private set
            {
                if (Equals(_songs, value)) return;
                _songs = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<Song> _songs;

        public ObservableCollection<Album> Albums
        {
            get => _albums;
            private set
            {
                if (Equals(_albums, value)) return;
                _albums = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<Album> _albums;

        public bool IsFetchingSongs
        {
            get => _isFetchingSongs;
            set
            {
                if (_isFetchingSongs == value) return;
                _isFetchingSongs = value;
                RaisePropertyChanged();
            }
        }
        private bool _isFetchingSongs;

        public bool IsFetchingAlbums
        {
            get => _isFetchingAlbums;
            set
            {
                if (_isFetchingAlbums == value) return;
                _isFetchingAlbums = value;
                RaisePropertyChanged();
            }
        }
        private bool _isFetchingAlbums;

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            // When arguments are given, all three keys must be present: a missing key throws
            // KeyNotFoundException and a non-numeric ArtistID throws from int.Parse. With null or
            // empty arguments the previously loaded artist is kept.
            if (args != null && args.Count > 0)
            {
                _artistID = int.Parse(args["ArtistID"]);
                ArtistName = args["ArtistName"];
                ArtistImageUrl = args["ArtistImageUrl"];
                // Each newly opened artist starts on the Songs tab.
                SelectedTabIndex = 0;
            }
            await base.InitializeAsync(args);
        }

        protected override async Task FetchRecordsAsync(string searchText = null, bool loadMore = true)
        {
            // Both search arguments are ignored. Every call restarts both lists from page one and
            // waits until both requests have finished.
            await Task.WhenAll(FetchSongsForArtistAsync(true), FetchAlbumsForArtistAsync(true));
        }

        /// <summary>
        /// async void so it can be bound as a parameterless RelayCommand action, which means the
        /// command returns before the fetch completes.
        /// </summary>
        private async void FetchMoreSongsForArtist()
        {
            await FetchSongsForArtistAsync(false);
        }

        private async Task FetchSongsForArtistAsync(bool refreshAll = false)
        {
            // Load-more is skipped when the last known page is already loaded or a fetch is
            // running. For example, with _totalSongPages 3 and _songPageNumber 3 it returns. A
            // refresh bypasses both checks.
            if (!refreshAll && (_songPageNumber == _totalSongPages || IsFetchingSongs))
            {
                return;
            }

            if (refreshAll)
            {
                _totalSongPages = int.MaxValue;
                _songPageNumber = 1;
            }
            else
            {
                // The counter is advanced before the request so the request asks for the next
                // page, and a failure rolls it back below.
                _songPageNumber++;
            }

            IsFetchingSongs = true;

            try
            {
                var songsResult = await _dralalioService.GetSongsAsync(null, _songPageNumber, SearchOrder.Relevance, false, artistID: _artistID);

                if (songsResult.IsSuccess)
                {
                    // The queued action reads _songPageNumber when it runs. Page 1 replaces the
                    // whole collection and discards earlier pages, while later pages are appended
                    // to the existing one.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_songPageNumber == 1)
                        {
                            Songs = songsResult.Payload.AsObservableCollection();
                        }
                        else
                        {
                            foreach (var song in songsResult.Payload)
                            {
                                Songs.Add(song);
                            }
                        }
                    });

                    // The page and total reported by the service become the state that the next
                    // load-more compares against.
                    _songPageNumber = songsResult.PageNumber;
                    _totalSongPages = songsResult.TotalPages;
                }
                else if (!refreshAll)
                {
                    // Undoing the increment lets the next load-more retry the same page. On a
                    // failed refresh the counter stays at 1.
                    _songPageNumber--;
                }
            }
            finally
            {
                // Cleared in finally so an exception from the service doesn't leave the guard
                // closed and block further load-more calls.
                IsFetchingSongs = false;
            }
        }

        private async void FetchMoreAlbumsForArtist()
        {
            await FetchAlbumsForArtistAsync(false);
        }

        private async Task FetchAlbumsForArtistAsync(bool refreshAll = false)
        {
            // Follows the same paging rules as the songs list, using the album counter, total and
            // in-flight flag.
            if (!refreshAll && (_albumPageNumber == _totalAlbumPages || IsFetchingAlbums))
            {
                return;
            }

            if (refreshAll)
            {
                _totalAlbumPages = int.MaxValue;
                _albumPageNumber = 1;
            }
            else
            {
                _albumPageNumber++;
            }

            IsFetchingAlbums = true;

            try
            {
                var albumsResult = await _dralalioService.GetAlbumsAsync(null, _albumPageNumber, SearchOrder.Relevance, artistID: _artistID);

                if (albumsResult.IsSuccess)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_albumPageNumber == 1)
                        {
                            Albums = albumsResult.Payload.AsObservableCollection();
                        }
                        else
                        {
                            foreach (var album in albumsResult.Payload)
                            {
                                Albums.Add(album);
                            }
                        }
                    });

                    _albumPageNumber = albumsResult.PageNumber;
                    _totalAlbumPages = albumsResult.TotalPages;
                }
                else if (!refreshAll)
                {
                    _albumPageNumber--;
                }
            }
            finally
            {
                IsFetchingAlbums = false;
            }
        }

        private void AddToSetlist(Song song)
        {
            // Only publishes a request message carrying the song, since this view model holds no
            // setlist of its own.
            App.Messenger.Send(new AddSongToSetlistRequestMessage(song));
        }

        private async Task ViewAlbumAsync(Album album)
        {
            // The album page is given only the album ID.
            var args = new AlbumPageNavigationArgs(album.ID).ToNavigationArgs();
            await FormsApp.Navigation.NavigateToAsync("album", args);
        }
    }
}
