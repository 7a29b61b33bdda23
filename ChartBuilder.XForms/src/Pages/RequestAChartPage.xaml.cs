/*
 * Page that takes its view model from the default SimpleIoc container, then loads its compiled
 * XAML.
 */
using ChartBuilder.Core;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestAChartPage : MvvmContentPage
    {
        public RequestAChartPage()
        {
            // The view model is assigned before InitializeComponent, so it is already set when the
            // XAML loads.
            ViewModel = SimpleIoc.Default.GetInstance<IRequestAChartViewModel>();
            InitializeComponent();
        }
    }
}
