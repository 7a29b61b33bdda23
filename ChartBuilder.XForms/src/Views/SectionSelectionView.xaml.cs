/*
 * Loads the markup-defined section pop-up; all of its behaviour comes from bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionSelectionView : Frame
	{
        public SectionSelectionView()
        {
            // The rows and taps bind to the inherited BindingContext.
            InitializeComponent();
        }
    }
}
