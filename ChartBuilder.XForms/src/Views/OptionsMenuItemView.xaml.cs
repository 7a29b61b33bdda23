/*
 * Code-behind for the compiled XAML options row; the constructor only loads its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsMenuItemView : ContentView
    {

        public OptionsMenuItemView()
        {
            // Builds the title, dot and icon from the XAML; their bindings read the row's
            // BindingContext.
            InitializeComponent();
        }

    }
}
