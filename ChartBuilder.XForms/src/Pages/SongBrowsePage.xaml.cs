/*
 * Receives song-browse settings as Shell query parameters and hands each one, as a name and string
 * value, to AddNavigationArg. SongBrowsePageNavigationArgs goes the other way: it turns typed
 * settings into a string dictionary keyed by the same property names. The page takes a fresh view
 * model from the container before its XAML is built.
 */
using System.Collections.Generic;
using System.Globalization;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(Mode), "Mode")]
    [QueryProperty(nameof(CategoryID), "CategoryID")]
    [QueryProperty(nameof(CategoryName), "CategoryName")]
    [QueryProperty(nameof(SearchText), "SearchText")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongBrowsePage : MvvmContentPage
    {
        public SongBrowsePage()
        {
            // GetInstanceWithoutCaching gives a new view model for each page rather than one
            // shared instance, and it is assigned before InitializeComponent so it already exists
            // when the XAML loads.
            this.ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISongBrowseListViewModel>();
            InitializeComponent();
        }

        /// <summary>
        /// Setter-only, so Shell can write to it; the value is never read back from this property.
        /// </summary>
        public string Mode
        {
            set
            {
                this.AddNavigationArg(nameof(Mode), value);
            }
        }

        public string CategoryID
        {
            set
            {
                this.AddNavigationArg(nameof(CategoryID), value);
            }
        }

        public string CategoryName
        {
            set
            {
                this.AddNavigationArg(nameof(CategoryName), value);
            }
        }
        public string SearchText
        {
            set
            {
                this.AddNavigationArg(nameof(SearchText), value);
            }
        }
    }

    public class SongBrowsePageNavigationArgs
    {
        public SongBrowsePageNavigationArgs(SongBrowseSubcategoryMode mode, int? categoryID = null, string categoryName = null, string searchText = null, bool includeOnlySongsWithCharts = false, SearchOrder searchOrder = SearchOrder.FullAgreement)
        {
            this.Mode = mode;
            this.SearchOrder = searchOrder;
            this.CategoryID = categoryID;
            this.CategoryName = categoryName;
            this.SearchText = searchText;
            this.IncludeOnlySongsWithCharts = includeOnlySongsWithCharts;
        }

        public SongBrowseSubcategoryMode Mode { get; }
        public SearchOrder SearchOrder { get; }
        public int? CategoryID { get; }
        public string CategoryName { get; }
        public string SearchText { get; }
        public bool IncludeOnlySongsWithCharts { get; }

        /// <summary>
        /// Keys use nameof, so they match the query property names on the page.
        /// </summary>
        public Dictionary<string, string> ToNavigationArgs()
        {
            // Values are strings: the enum becomes its name, such as "Genres", and the bool
            // becomes "True" or "False". SearchText is added even when it is null.
            var args = new Dictionary<string, string>
            {
                { nameof(Mode), this.Mode.ToString() },
                { nameof(SearchOrder), this.SearchOrder.ToString() },
                { nameof(SearchText), this.SearchText },
                { nameof(IncludeOnlySongsWithCharts), this.IncludeOnlySongsWithCharts.ToString() },
            };
            // CategoryName is added only together with an ID, so a name without an ID is dropped.
            // For example, ID 42 becomes "42" under the invariant culture.
            if (this.CategoryID.HasValue)
            {
                args.Add(nameof(CategoryID), this.CategoryID.Value.ToString(CultureInfo.InvariantCulture));
                args.Add(nameof(CategoryName), this.CategoryName);
            }
            return args;
        }

        public enum SongBrowseSubcategoryMode
        {
            All,
            Themes,
            Genres,
        }
    }
}
