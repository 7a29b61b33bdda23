/*
 * Builds the item template for library songs on the setlist builder page, giving each song a
 * ChartRowView whose commands come from the collection view's binding context and whose state
 * flags come from the song item itself.
 */
using ChartBuilder.Core;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using PanCardView;
using PanCardView.EventArgs;
using PanCardView.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    public partial class SetlistBuilderPage: MvvmContentPage
    {
        private DataTemplate CreateLibrarySongTemplate()
        {
            // The factory creates a new ChartRowView with its own bindings each time the template
            // is instantiated.
            return new DataTemplate(() =>
            {
                var chartRowView = new ChartRowView();

                // With _cloudChartCollectionView as the source, this path resolves against that
                // view's BindingContext rather than the row's own context, which is the song item.
                chartRowView.SetBinding(SongView.AddCommandProperty,
                    new Binding("BindingContext.AddLibrarySongToSetlistCommand", source: _cloudChartCollectionView));
                chartRowView.SetBinding(SongView.CanAddToSetlistProperty,
                    new Binding("BindingContext.CanUpdateSetlists", source: _cloudChartCollectionView));
                // HasChart is not bound directly; it takes ShowPlaceholder as passed through the
                // converter found under the key bib.
                chartRowView.SetBinding(ChartRowView.HasChartProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.ShowPlaceholder), converter: FindConverter("bib")));
                chartRowView.SetBinding(ChartRowView.IsAddedProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.IsAddedToSetlist)));
                chartRowView.SetBinding(ChartRowView.IsAddingProperty,
                    new Binding(nameof(SetlistBuilderLibrarySong.IsBeingAddedToSetlist)));
                chartRowView.SetBinding(TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.PreviewLibrarySongCommand", source: _cloudChartCollectionView));

                return chartRowView;
            });
        }
    }
}
