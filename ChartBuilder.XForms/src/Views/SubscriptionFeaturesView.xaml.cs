/*
 * Code-behind for the feature panel, whose layout and idiom switching are all declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionFeaturesView : ContentView
    {
        public SubscriptionFeaturesView()
        {
            // Loads the grids declared in the markup; without this call the view is empty.
            InitializeComponent();
        }
    }
}
