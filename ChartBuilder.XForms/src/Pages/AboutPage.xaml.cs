/*
 * Builds the About page by taking its IAboutViewModel from the SimpleIoc container and then
 * loading the compiled XAML layout.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : MvvmContentPage
    {
        public AboutPage()
        {
            // Assigned before InitializeComponent, so the view model already exists when the XAML
            // is loaded.
            ViewModel = SimpleIoc.Default.GetInstance<IAboutViewModel>();
            InitializeComponent();
        }
    }
}
