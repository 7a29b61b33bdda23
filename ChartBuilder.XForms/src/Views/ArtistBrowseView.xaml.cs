/*
 * Sets the artist list's grid column count from the main page width each time this view is given a
 * new size.
 */
using ChartBuilder.XForms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtistBrowseView : ContentView
    {
        public ArtistBrowseView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            var appWidth = Application.Current.MainPage.Width;

            // Only a positive allocated width triggers the update, but the count itself uses the
            // page width.
            if (width > 0)
            {
                // A 1000-wide page gives 4.48, which rounds up to 5 columns.
                var columns = appWidth / 223;
                this._gridLayout.Span = (int)System.Math.Ceiling(columns);
                this._artistListView.ItemsLayout = this._gridLayout;
            }
        }
    }
}
