/*
 * Builds the developer tools page, giving it its own view model before the XAML layout loads.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    public partial class DeveloperToolsPage : MvvmContentPage
    {
        public DeveloperToolsPage()
        {
            // The uncached lookup gives each page a new view model instance.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IDeveloperToolsViewModel>();

            InitializeComponent();
        }
    }
}
