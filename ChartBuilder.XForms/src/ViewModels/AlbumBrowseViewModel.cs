/*
 * Paged album search list. The base class calls FetchRecordsAsync with the search text and current
 * page; the method queries the service ordered by relevance, adds the results on the main thread
 * and sets the empty view. A new search replaces the collection, while loadMore adds to the
 * existing one. Selecting an album navigates to the album page by its ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Pages;

namespace ChartBuilder.XForms.ViewModels
{
	public class AlbumBrowseViewModel : BrowseViewModelBase, IAlbumBrowseViewModel
    {
        private readonly IDralalioService _dralalioService;
        private ObservableCollection<Album> _albums;
        private bool _showEmptyView;

        public AlbumBrowseViewModel(IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;

            Albums = new ObservableCollection<Album>();
            ViewAlbumCommand = new RelayCommand<Album>((album) => ViewAlbum(album));
            ShowEmptyView = false;
        }

        /// <summary>
        /// command to view an album
        /// </summary>
        public ICommand ViewAlbumCommand { get; }
        /// <summary>
        /// the albums we display
        /// </summary>
        public ObservableCollection<Album> Albums
        {
            get => _albums;
            set
            {
                if (Equals(_albums, value)) return;
                _albums = value;
                RaisePropertyChanged(nameof(Albums));
            }
        }
        /// <summary>
        /// should we show the empty / not found view.
        /// </summary>
        public bool ShowEmptyView
        {
            get => _showEmptyView;
            set
            {
                if (_showEmptyView == value) return;
                _showEmptyView = value;
                RaisePropertyChanged(nameof(ShowEmptyView));
            }
        }

        /// <summary>
        /// An existing true value is left as it is. Otherwise the flag becomes true when Albums is
        /// null or empty, so a first visit with no albums loaded gives true.
        /// </summary>
        public override Task InitializeAsync(Dictionary<string, string> args)
        {
            if (!OverrideInitializeCheck)
            {
                OverrideInitializeCheck = Albums?.Any() != true;
            }

            return base.InitializeAsync(args);
        }

        protected override async Task FetchRecordsAsync(string searchText, bool loadMore = false)
        {
            // The empty view is hidden while a fetch runs and set again only once results or a
            // failure come back.
            ShowEmptyView = false;

            App.Logger().Trace($"Fetching Album Browse list... page[{PageNumber}]");

            // A fresh search replaces the collection, and the setter notifies; a load-more keeps
            // the existing albums and appends to them.
            if (!loadMore)
            {
                Albums = new ObservableCollection<Album>();
            }

            var albumsResult = await _dralalioService.GetAlbumsAsync(searchText, PageNumber, SearchOrder.Relevance);

            if (albumsResult.IsSuccess)
            {
                TotalPages = albumsResult.TotalPages;
                // Albums is bound to the UI, so additions run on the main thread. ShowEmptyView is
                // set after the loop so it reflects the final count.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var album in albumsResult.Payload)
                    {
                        Albums.Add(album);
                    }

                    ShowEmptyView = Albums.Count == 0;
                });
            }
            else
            {
                // A failed fetch keeps any albums already loaded. For example, a failed load-more
                // with 20 albums shown keeps showing them and no empty view.
                ShowEmptyView = Albums.Count == 0;
            }
        }

        private async void ViewAlbum(Album album)
        {
            // A null selection is ignored.
            if (album != null)
            {
                var args = new AlbumPageNavigationArgs(albumID: album.ID).ToNavigationArgs();
                await FormsApp.Navigation.NavigateToAsync("album", args);
            }
        }
    }
}
