/*
 * Builds the data template for rows in the library chart list: each row takes its commands and
 * add-to-setlist permission from the page view model reached through the collection view, and its
 * chart, added and adding states from its own song item.
 */
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Resources;
using ChartBuilder.XForms.Services;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ChartBuilder.XForms.Pages
{
    public partial class SetlistBuilderPage : MvvmContentPage
    {
        private DataTemplate CreateLibraryChartTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own view
            // and its own set of bindings.
            return new DataTemplate(() =>
            {
                var chartRowView = new ChartRowView();

                // The source is the collection view's BindingContext because each row's own
                // context is a song item, not the page view model.
                chartRowView.SetBinding(SongView.AddCommandProperty,
                    new Binding("BindingContext.AddLibrarySongToSetlistCommand", source: _libraryChartCollectionView));
                chartRowView.SetBinding(SongView.CanAddToSetlistProperty,
                    new Binding("BindingContext.CanUpdateSetlists", source: _libraryChartCollectionView));
                // The chart flag comes from ShowPlaceholder passed through the converter stored
                // under this resource key.
                chartRowView.SetBinding(ChartRowView.HasChartProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.ShowPlaceholder), converter: FindConverter("bib")));
                chartRowView.SetBinding(ChartRowView.IsAddedProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.IsAddedToSetlist)));
                chartRowView.SetBinding(ChartRowView.IsAddingProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.IsBeingAddedToSetlist)));
                chartRowView.SetBinding(TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.PreviewLibrarySongCommand", source: _libraryChartCollectionView));

                return chartRowView;
            });
        }

        /// <summary>
        /// Page resources are checked first, then application resources; if neither holds the key,
        /// the dictionary indexer throws.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;

            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
