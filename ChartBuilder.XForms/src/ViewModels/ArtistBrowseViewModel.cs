/*
 * Backs an artist search list: a new search fetches one page of artists from the Dralalio service
 * into an observable collection that the view binds to, and a load-more fetch appends the next
 * page to it. ShowEmptyView turns on only after a fetch leaves the list with no items. Selecting
 * an artist navigates to the "artist" page with its ID, name and full image URL.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public class ArtistBrowseViewModel : BrowseViewModelBase, IArtistBrowseViewModel
    {
        private readonly IDralalioService _dralalioService;

        public ArtistBrowseViewModel(IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;

            Artists = new ObservableCollection<Artist>();
            ViewArtistCommand = new RelayCommand<Artist>(async artist => await ViewArtistAsync(artist));
            ShowEmptyView = false;
        }

        public ICommand ViewArtistCommand { get; }

        public ObservableCollection<Artist> Artists
        {
            get => _artists;
            set
            {
                if (Equals(_artists, value)) return;
                _artists = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<Artist> _artists;

        public bool ShowEmptyView
        {
            get => _showEmptyView;
            set
            {
                if (_showEmptyView == value) return;
                _showEmptyView = value;
                RaisePropertyChanged();
            }
        }
        private bool _showEmptyView;

        public override Task InitializeAsync(Dictionary<string, string> args)
        {
            if (!OverrideInitializeCheck)
            {
                // Artists?.Any() != true is true for both a null and an empty list, so the flag is
                // raised whenever nothing is loaded yet. A flag that is already raised is never
                // cleared here.
                OverrideInitializeCheck = Artists?.Any() != true;
            }
            return base.InitializeAsync(args);
        }

        protected override async Task FetchRecordsAsync(string searchText, bool loadMore = false)
        {
            // Hidden at the start of every fetch so the empty message doesn't show while a new
            // page is loading.
            ShowEmptyView = false;

            App.Logger().Trace($"Fetching Artist Browse list... page[{PageNumber}]");
            if (!loadMore)
            {
                // A new search swaps in a fresh collection, which raises a property change so the
                // view rebinds. Load-more keeps the current items and appends to them.
                Artists = new ObservableCollection<Artist>();
            }

            var artistsResult = await _dralalioService.GetArtistsAsync(searchText, PageNumber, SearchOrder.Relevance);

            if (artistsResult.IsSuccess)
            {
                TotalPages = artistsResult.TotalPages;
                // Items are added on the main thread because the bound collection raises change
                // events to the UI. The empty check runs after the adds so it sees the final
                // count.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var artist in artistsResult.Payload)
                    {
                        Artists.Add(artist);
                    }

                    ShowEmptyView = Artists.Count == 0;
                });
            }
            else
            {
                ShowEmptyView = Artists.Count == 0;
            }
        }

        private async Task ViewArtistAsync(Artist artist)
        {
            if (artist != null)
            {
                var args = new ArtistPageNavigationArgs(artist.ID, artist.Name, artist.ImageUrlFull).ToNavigationArgs();
                await FormsApp.Navigation.NavigateToAsync("artist", args);
            }
        }
    }
}
