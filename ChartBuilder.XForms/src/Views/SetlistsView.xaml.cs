/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML.
 */
using Xamarin.Forms;


namespace ChartBuilder.XForms.Views
{
    public partial class SetlistsView : ContentView
    {
        public SetlistsView()
        {
            // Loads the XAML-declared controls into this view.
            InitializeComponent();
        }
    }
}
