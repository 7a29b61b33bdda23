/*
 * Wires the browse page's three horizontal lists and its offline message to the page-level view
 * model. After the XAML loads, each list's BindingContext is bound to one sub-view-model, and its
 * item template builds a fixed-width tile. Each tile's commands are bound through _browseView's
 * BindingContext.
 */
using ChartBuilder.Core;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    public partial class BrowsePage : MvvmContentPage
	{
		public BrowsePage ()
		{
			Inject();
			
			// InitializeComponent creates the XAML-named elements used below, so it must run
			// before the icon and layout setup touch them.
			InitializeComponent ();

			searchButton.Image = ImageResources.SearchIcon;

			SetupLayout();
		}

	    private void SetupLayout()
	    {
	        // Binding BindingContextProperty resolves against the inherited page context, so each
	        // list then binds against its own sub-view-model.
	        _newReleasesView.SetBinding(BindingContextProperty, new Binding(nameof(BrowseViewModel.NewReleasesViewModel)));

	        _newReleasesView.ItemTemplate = new DataTemplate(() =>
	        {
	            var songRowview = new SongRowView();
	            // Inside the template each row's BindingContext is its song, so page-level
	            // commands and flags are reached through _browseView's BindingContext, not the
	            // row's.
	            songRowview.SetBinding(SongView.AddCommandProperty, new Binding("BindingContext.AddSongCommand", source: _browseView));
	            songRowview.SetBinding(SongRowView.ArtistTapCommandProperty, new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));
	            songRowview.SetBinding(SongView.CanAddToSetlistProperty, new Binding("BindingContext.CanUpdateSetlists", source: _browseView));
	            songRowview.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.PreviewSongChartCommand", source: _browseView));

	            songRowview.WidthRequest = 333;

	            return songRowview;
            });

            _themesView.SetBinding(BindingContextProperty, new Binding(nameof(BrowseViewModel.ThemesViewModel)));

            _themesView.ItemTemplate = new DataTemplate(() =>
            {
                var albumRowview = new AlbumTileView();
                albumRowview.Padding = new Thickness(16, 0, 0, 0);
                // Theme and genre tiles both use SubcategoryTappedCommand, the same command as the
                // song row's artist tap.
                albumRowview.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));

                albumRowview.WidthRequest = 164;

                return albumRowview;
            });

            _genresView.SetBinding(BindingContextProperty, new Binding(nameof(BrowseViewModel.GenresViewModel)));

            _genresView.ItemTemplate = new DataTemplate(() =>
            {
                var artistRowview = new ArtistTileView();
                artistRowview.Padding = new Thickness(16, 0, 0, 0);
                artistRowview.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));
                artistRowview.WidthRequest = 164;

                return artistRowview;
            });

            _emptyViewDetailLabel.SetBinding(Label.TextProperty, new Binding(nameof(BrowseViewModel.EmptyViewDetailText)));

            // The empty-state stack is visible only while IsOffline is true.
            _emptyViewStack.SetBinding(IsVisibleProperty, new Binding(nameof(BrowseViewModel.IsOffline)));
	    }
    }
}
