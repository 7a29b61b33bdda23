/*
 * Code-behind whose only job is loading the compiled XAML footer layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InAppPurchasePageFooterView : ContentView
    {
        public InAppPurchasePageFooterView()
        {
            // Link tap commands bind to whatever BindingContext the hosting page passes down.
            InitializeComponent();
        }
    }
}
