/*
 * Account settings page that takes its view model from the SimpleIoc default container, then
 * builds its compiled XAML content.
 */
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingsPage : MvvmContentPage
    {
        public AccountSettingsPage()
        {
            // This runs before InitializeComponent, so the view model is already assigned when the
            // XAML elements are created.
            ViewModel = SimpleIoc.Default.GetInstance<IAccountSettingsViewModel>();
            InitializeComponent();
        }
    }
}
