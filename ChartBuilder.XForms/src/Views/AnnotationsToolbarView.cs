/*
 * A toolbar view whose content comes entirely from compiled XAML, loaded by its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnotationsToolbarView : ContentView
    {
        public AnnotationsToolbarView()
        {
            InitializeComponent();
        }
    }
}
