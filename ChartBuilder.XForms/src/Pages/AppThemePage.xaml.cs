/*
 * Shows the theme-list page, backed by an IAppThemeViewModel from the container.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppThemePage : MvvmContentPage
    {
        public AppThemePage()
        {
            // Resolved without caching, so each page gets its own view-model instance.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IAppThemeViewModel>();
            InitializeComponent();
        }
    }
}
