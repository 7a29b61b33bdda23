/*
 * Builds the item templates the browse page uses for song cards, song rows and artist rows. Each
 * template creates a new view per item and binds its commands and add-enabled flag to properties
 * on _browseView's BindingContext. The row's own binding context stays the data item, while its
 * commands come from the page-level view model.
 */
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BrowsePage : MvvmContentPage
	{
        public BrowsePage ()
		{
            // The template factories read _browseView each time they create a view, so the field
            // must be assigned before any list uses these templates.
            InitializeComponent ();
		}

        /// <summary>
        /// Unlike the row template, this sets only a fixed width of 333 and binds no artist-tap
        /// command.
        /// </summary>
        private DataTemplate CreateSongCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var songView = new SongRowView();
                songView.SetBinding(SongView.AddCommandProperty, new Binding("BindingContext.AddSongCommand", source: _browseView));
                songView.SetBinding(SongView.CanAddToSetlistProperty, new Binding("BindingContext.CanUpdateSetlists", source: _browseView));
                songView.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.PreviewSongChartCommand", source: _browseView));
                songView.WidthRequest = 333d;
                return songView;
            });
        }

        /// <summary>
        /// Rows get 5 units of margin above and below and a height of 75. The artist tap uses
        /// SubcategoryTappedCommand, the same command that artist rows use.
        /// </summary>
        private DataTemplate CreateSongRowTemplate()
        {
            return new DataTemplate(() =>
            {
                var songView = new SongRowView();
                songView.Margin = new Thickness(0d, 5d, 0d, 5d);
                songView.SetBinding(SongView.AddCommandProperty, new Binding("BindingContext.AddSongCommand", source: _browseView));
                songView.SetBinding(SongRowView.ArtistTapCommandProperty, new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));
                songView.SetBinding(SongView.CanAddToSetlistProperty, new Binding("BindingContext.CanUpdateSetlists", source: _browseView));
                songView.HeightRequest = 75d;
                songView.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.PreviewSongChartCommand", source: _browseView));
                return songView;
            });
        }

        private DataTemplate CreateArtistRowTemplate()
        {
            return new DataTemplate(() =>
            {
                var artistView = new ArtistRowView();
                // The left margin of 12 indents artist rows relative to song rows, which have no
                // left margin.
                artistView.Margin = new Thickness(12d, 5d, 0d, 5d);
                artistView.HeightRequest = 75d;
                artistView.SetBinding(TapCommandContentView.TapCommandProperty, new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));
                return artistView;
            });
        }
	}
}
