/*
 * Builds the row template for the page's song list. Each row gets its per-song state from its own
 * item, a SetlistBuilderSong, and gets its commands and the add permission from the view model
 * reached through the all-songs collection view.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Controls;
using Xamarin.CommunityToolkit.Extensions;
using ChartBuilder.Core;
using Thickness = Xamarin.Forms.Thickness;
using ChartBuilder.XForms.Extensions;
using CollectionView = Xamarin.Forms.CollectionView;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using ChartBuilder.XForms.Views;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SetlistBuilderPage : MvvmContentPage
    {
        // Row template for the list of all songs; commands come from the page's view model
        // through the binding context of the all-songs collection view.
        private DataTemplate CreateSongRowTemplate()
        {
            // The factory runs each time the list creates a row view, so every row gets its own
            // SongRowView and bindings, and _allChartCollectionView is read at that point rather
            // than when the template is built.
            return new DataTemplate(() =>
            {
                var songRow = new SongRowView
                {
                    Margin = new Thickness(0, 8, 0, 8)
                };

                // An explicit source is needed here because the row's own binding context is the
                // song item, which does not have these commands.
                songRow.SetBinding(SongView.AddCommandProperty,
                    new Binding("BindingContext.AddSongToSetlistCommand", source: _allChartCollectionView));
                songRow.SetBinding(SongView.CanAddToSetlistProperty,
                    new Binding("BindingContext.CanUpdateSetlists", source: _allChartCollectionView));
                // With no source given, these paths resolve against the row's binding context, so
                // the added and adding indicators follow that song's flags.
                songRow.SetBinding(SongRowView.IsAddedProperty,
                    new Binding(nameof(SetlistBuilderSong.IsAddedToSetlist)));
                songRow.SetBinding(SongRowView.IsAddingProperty,
                    new Binding(nameof(SetlistBuilderSong.IsBeingAddedToSetlist)));
                // Tapping a row runs the view model's preview command rather than adding the song.
                songRow.SetBinding(TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.PreviewSongCommand", source: _allChartCollectionView));

                return songRow;
            });
        }
    }
}
