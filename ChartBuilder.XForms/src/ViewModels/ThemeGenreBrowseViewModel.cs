/*
 * Lists theme or genre tiles from the Dralalio service and opens the song browse page filtered to
 * the tapped tile. Mode is taken from the navigation arguments and picks both the page title and
 * the service call that FetchRecordsAsync makes. Theme and Genre results go into the one
 * Subcategories collection. A fresh fetch replaces that collection, while load-more appends to it
 * on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Pages;

namespace ChartBuilder.XForms.ViewModels
{
    public class ThemeGenreBrowseViewModel : BrowseViewModelBase, IThemeGenreBrowseViewModel
    {
        #region Variables

        private ObservableCollection<Subcategory> subcategories;
        private readonly IDralalioService _dralalioService;
        private TileBrowseSubcategoryMode mode;

        /// <summary>
        /// Themes is the default value, so a never-set or unparsable mode means themes.
        /// </summary>
        public enum TileBrowseSubcategoryMode
        {
            Themes,
            Genres
        }
        #endregion

        #region Ctor
        public ThemeGenreBrowseViewModel(IDralalioService dralalioService)
        {
            _dralalioService = dralalioService;

            Subcategories = new ObservableCollection<Subcategory>();

            SubcategoryTappedCommand = new RelayCommand<Subcategory>(GoToSubcategory);
        }
        #endregion


        #region Commands
        public ICommand SubcategoryTappedCommand {get;}
        #endregion

        #region Properties
        public ObservableCollection<Subcategory> Subcategories
        {
            get => subcategories;
            set
            {
                if (object.Equals(subcategories, value))
                    return;
                subcategories = value;
                RaisePropertyChanged();
            }
        }
        public TileBrowseSubcategoryMode Mode
        {
            get => mode;
            set
            {
                if (mode == value)
                    return;

                mode = value;
                // PageTitle is computed from Mode, so its change is raised alongside.
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged();
            }
        }

        public string PageTitle => Mode == TileBrowseSubcategoryMode.Genres ? AppResources.GenresText : AppResources.ThemesText;

        #endregion

        #region Methods

        public override Task InitializeAsync(Dictionary<string, string> args)
        {
            if (args != null)
            {
                if (args.ContainsKey("Mode"))
                {
                    // A failed parse yields Themes, the default, and still replaces any previous
                    // mode.
                    Enum.TryParse(args["Mode"], out TileBrowseSubcategoryMode m);

                    Mode = m;
                }
            }
           
            // The flag is only raised here, never cleared: a null or empty Subcategories forces it
            // true, and an earlier true value is kept.
            if (!OverrideInitializeCheck)
                OverrideInitializeCheck = (Subcategories == null || !Subcategories.Any());

            return base.InitializeAsync(args);
        }

        protected override async Task FetchRecordsAsync(string searchText, bool loadMore = false)
        {
            App.Logger().Trace($"Fetching Tile Browse list... page[{this.PageNumber}]");

            // A new search replaces the collection; load-more keeps it and appends.
            if (!loadMore)
            {
                Subcategories = new ObservableCollection<Subcategory>();
            }

            // Genres is the only mode that is not sent to the themes call.
            if (Mode == TileBrowseSubcategoryMode.Themes)
            {
                ThemeListResult result = await _dralalioService.GetThemesAsync(searchText, PageNumber);

                // On failure TotalPages and the list are left unchanged, so a fresh search that
                // fails leaves an empty list.
                if(result.IsSuccess)
                {
                    TotalPages = result.TotalPages;

                    // Items are added on the main thread because Subcategories is bound to the UI.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (Theme theme in result.Payload)
                        {
                            Subcategories.Add(theme);
                        }
                    });
                    
                }
            }
            else
            {
                GenreListResult result = await _dralalioService.GetGenresAsync(searchText, PageNumber);

                if (result.IsSuccess)
                {
                    TotalPages = result.TotalPages;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (Genre genre in result.Payload)
                        {
                            Subcategories.Add(genre);
                        }
                    });
                }
            }
        }

        private async void GoToSubcategory(Subcategory subcategory)
        {
            // Maps the tile mode to the song browse page's own mode enum; any mode other than
            // Genres becomes Themes.
            SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode songBrowseMode = Mode == TileBrowseSubcategoryMode.Genres
                        ? SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Genres
                        : SongBrowsePageNavigationArgs.SongBrowseSubcategoryMode.Themes;

            // The subcategory's ID and name are passed on, and includeOnlySongsWithCharts is false
            // for every tile tap.
            Dictionary<string, string> args = new SongBrowsePageNavigationArgs(songBrowseMode, subcategory.ID, subcategory.Name, includeOnlySongsWithCharts: false).ToNavigationArgs();
            await FormsApp.Navigation.NavigateToAsync("songBrowse", args);
        }

        #endregion
    }
}
