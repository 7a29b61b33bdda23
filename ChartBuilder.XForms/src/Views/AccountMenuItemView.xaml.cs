/*
 * Code-behind for a XAML view, compiled at build time, deriving from TapCommandContentView.
 */
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountMenuItemView : TapCommandContentView
    {
        public AccountMenuItemView()
        {
            // Builds the content declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
