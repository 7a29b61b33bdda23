/*
 * Empty settings page; the constructor loads its XAML, which holds only an empty Grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirturnSettingsPage : ContentPage
    {
        public AirturnSettingsPage()
        {
            InitializeComponent();
        }
    }
}
