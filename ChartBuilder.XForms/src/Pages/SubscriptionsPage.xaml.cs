/*
 * Builds the subscriptions page, resolving a subscriptions view model from the IoC container and
 * then loading the page's compiled XAML.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsPage : MvvmContentPage
    {
        #region Constructors

        public SubscriptionsPage()
        {
            // Asks the container for a new view model instance that it does not cache.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISubscriptionsViewModel>();

            InitializeComponent();
        }

        #endregion
    }
}
