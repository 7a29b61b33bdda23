/*
 * Serves as the shared base for searchable, paged browse screens whose subclasses do the actual
 * loading in FetchRecordsAsync. Search, initialization and the fetch-more command all go through
 * CallFetchRecordsAsync. That method refuses to run while the view model is busy or inactive,
 * keeps PageNumber and TotalPages in step, and wraps the subclass fetch in RunIsBusyTaskAsync.
 * _initialized is shared between InitializeAsync and OnConnectivityChanged and decides whether a
 * repeat initialization reloads anything. Song previews and chart requests check connectivity
 * before navigating.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using GalaSoft.MvvmLight;

namespace ChartBuilder.XForms.ViewModels
{
    public abstract class BrowseViewModelBase : FormsViewModel, IBrowseViewModel
    {
        /// <summary>
        /// Set only once an initialization could actually fetch, and cleared when connectivity
        /// returns, so a skipped or offline load is retried on the next initialization.
        /// </summary>
        private bool _initialized = false;

        public BrowseViewModelBase()
        {
            // Starts unbounded so the first page check in CallFetchRecordsAsync always passes
            // until a subclass stores the real page count.
            this.TotalPages = int.MaxValue;

            SearchCommand = new RelayCommand<string>(async searchText => await SearchAsync(searchText));
            FetchMoreRecordsCommand = new RelayCommand(FetchMoreRecords);
            RequestChartCommand = new RelayCommand(RequestChart);

            // A logout clears SearchText through HandleLoggedOutMessage.
            this.MessengerInstance.Register<LoggedOutMessage>(this, HandleLoggedOutMessage);
        }

        #region Properties

        private string _searchText;

        public string SearchText
        {
            get => this._searchText;
            protected set
            {
                // Ordinal comparison means a change in letter case counts as a new search and
                // raises notifications.
                if (string.Equals(this._searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._searchText = value;
                // EmptyViewDetailText is built from SearchText, so it is announced here too.
                this.RaisePropertyChanged("EmptyViewDetailText");
                this.RaisePropertyChanged("SearchText");
            }
        }

        public string EmptyViewDetailText =>
            string.Format(AppResources.NoResultsFoundText, this.SearchText);

        public ICommand SearchCommand { get; }

        public ICommand FetchMoreRecordsCommand { get; }

        public ICommand RequestChartCommand { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _pageNumber;

        public int PageNumber
        {
            get => this._pageNumber;
            private set
            {
                if (this._pageNumber == value)
                {
                    return;
                }

                this._pageNumber = value;
                this.RaisePropertyChanged("PageNumber");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _overrideInitializeCheck = false;

        /// <summary>
        /// flag that forces initialization to run again even if it already ran
        /// </summary>
        public bool OverrideInitializeCheck
        {
            get => _overrideInitializeCheck;
            set
            {
                if (_overrideInitializeCheck == value)
                    return;

                _overrideInitializeCheck = value;
                this.RaisePropertyChanged("OverrideInitializeCheck");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _songSelected = false;

        /// <summary>
        /// Set to true when a song preview opens.
        /// </summary>
        protected bool _isSongSelected
        {
            get => _songSelected;
            set
            {
                if (_songSelected == value)
                    return;

                _songSelected = value;
                this.RaisePropertyChanged("_isSongSelected");
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reloads unless the view model is already initialized, the search text is unchanged and
        /// OverrideInitializeCheck is off. A changed non-blank search goes through SearchAsync. The
        /// same non-blank text reloads page one directly, because SearchAsync ignores text equal to
        /// the current SearchText. Blank or whitespace text resets the search to empty and loads
        /// page one.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);

            string existingSearch = this.SearchText;
            string searchText = this.SearchText;

            if (args != null && args.ContainsKey("SearchText"))
            {
                searchText = args["SearchText"];
            }

            if (!OverrideInitializeCheck && _initialized && existingSearch == searchText)
            {
                return;
            }

            // If busy or inactive the fetch below will do nothing, so the flag stays false and the
            // next call tries again.
            if (this.CanFetchRecords)
            {
                _initialized = true;
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                if (searchText == existingSearch)
                {
                    await CallFetchRecordsAsync(loadMore: false);
                }
                else
                {
                    await SearchAsync(searchText);
                }
            }
            else
            {
                this.SearchText = string.Empty;
                await CallFetchRecordsAsync(loadMore: false);
            }
        }

        #endregion

        #region Protected methods

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _totalPages;

        protected int TotalPages
        {
            get => this._totalPages;
            set
            {
                if (this._totalPages == value)
                {
                    return;
                }

                this._totalPages = value;
                this.RaisePropertyChanged("TotalPages");
            }
        }

        /// <summary>
        /// Every fetch path in this class checks this first.
        /// </summary>
        protected bool CanFetchRecords => !this.IsBusy && this.IsActive;

        /// <summary>
        /// Any reconnect clears _initialized. Only an active view model refetches at once, calling
        /// the subclass directly with the current search and the default loadMore of true.
        /// </summary>
        protected override async void OnConnectivityChanged()
        {
            if (!this.IsOffline)
            {
                // If the VM was initialized while offline, reset these values.
                _initialized = false;
            }

            if (!this.IsOffline && this.IsActive)
            {
                // We've just been connected, try to load the songs.
                await FetchRecordsAsync(this.SearchText);
            }
        }

        /// <summary>
        /// Returns a completed task without fetching when the text is unchanged or a fetch cannot
        /// start now.
        /// </summary>
        public virtual Task SearchAsync(string searchText)
        {
            if ((this.SearchText == searchText) || (!this.CanFetchRecords))
            {
                return Task.CompletedTask;
            }

            // Set the text before firing off the task so we immediately return (so tapping on something won't do anything while searching
            // is in progress).
            this.SearchText = searchText;

            return CallFetchRecordsAsync(loadMore: false);
        }

        /// <summary>
        /// The offline check runs before the null check, so a null song still shows the offline
        /// dialog when there is no connection.
        /// </summary>
        protected async Task PreviewSongChartAsync(Song song)
        {
            App.Logger().Trace($"Preview song { song?.Name } from artist { song?.ArtistName }");

            // If offline, show a message and return
            if (this.IsOffline)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineChartMessageText,
                    AppResources.InternetRequiredTitleText, "OK");
                return;
            }

            if(song != null)
            {
                _isSongSelected = true;
                // Grab the default language for this song
                SongLanguage defaultSongLanguage = song.Languages.DefaultSongLanguage();
                // A song without a default language gets ID 0, which also forces the placeholder
                // flag below.
                int songLanguageId = defaultSongLanguage?.ChartLanguageID ?? 0;

                var nav = new ChartPreviewPageNavigationArgs(
                       songLanguageId,
                       defaultSongLanguage?.Version ?? 0,
                       ChartContentType.DralalioChart,
                       (song.ShowPlaceholder || !song.HasChartAvailable || songLanguageId == 0 || song.Status != SongStatus.Released),
                       song.ImageUrlFull,
                       song.ID,
                       false,
                       !song.CanAddToSetlist).ToNavigationArgs();

                await FormsApp.Navigation.NavigateToAsync("chartPreview", nav, false);

                defaultSongLanguage = null;
                nav = null;
            }
        }

        /// <summary>
        /// async void because it is invoked as a command handler. With no connection it shows a
        /// dialog instead of navigating.
        /// </summary>
        protected async void RequestChart()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
                    AppResources.OfflineSupportMessageText, "OK");
            }
            else
            {
                await FormsApp.Navigation.NavigateToAsync("requestAChart", null, true);
            }
        }

        #endregion

        #region Abstract methods

        protected abstract Task FetchRecordsAsync(string searchText = null, bool loadMore = true);

        #endregion

        #region Private methods

        /// <summary>
        /// A new search (loadMore false) resets TotalPages to int.MaxValue and PageNumber to 1.
        /// Loading more advances PageNumber by one.
        /// </summary>
        private async Task CallFetchRecordsAsync(bool loadMore = true)
        {
            if (!this.CanFetchRecords)
            {
                return;
            }

            this.TotalPages = loadMore ? this.TotalPages : int.MaxValue;
            this.PageNumber = loadMore ? this.PageNumber + 1 : 1;

            // Example: with PageNumber 3 and TotalPages 3, loading more sets PageNumber to 4,
            // which is over the total, so no fetch happens. PageNumber keeps the advanced value.
            if (this.PageNumber > this.TotalPages)
            {
                return;
            }

            // Running inside the busy wrapper makes CanFetchRecords false during the fetch, so
            // overlapping calls return early.
            await RunIsBusyTaskAsync(async () =>
            {
                App.Logger()
                    .Trace($"Request fetch records search[{this.SearchText}] page number[{this.PageNumber}] of [{this.TotalPages}]");

                await FetchRecordsAsync(this.SearchText, loadMore);
            });
        }

        /// <summary>
        /// Command handler for scrolling further, which always asks for the next page.
        /// </summary>
        private async void FetchMoreRecords()
        {
            await CallFetchRecordsAsync();
        }

        private void HandleLoggedOutMessage(LoggedOutMessage message)
        {
            // Null differs from any non-null search, so both SearchText and EmptyViewDetailText
            // raise change notifications.
            this.SearchText = null;
        }

        #endregion
    }
}
