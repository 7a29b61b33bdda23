/*
 * Code-behind for a song row view whose layout comes from its compiled XAML.
 */
namespace ChartBuilder.XForms.Views {
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlbumDetailSongRowView : SongView {

        public AlbumDetailSongRowView() {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
