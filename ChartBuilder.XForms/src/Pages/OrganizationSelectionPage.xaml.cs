/*
 * Shows an organization selection page with a view model freshly resolved from the IoC container
 * and set before the XAML loads. The hardware back button is always consumed and only runs the
 * view model's close command when that view model allows closing. Each size change sets the
 * content grid's margin by orientation and device idiom.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationSelectionPage : MvvmContentPage
    {
        private readonly Thickness _landscapeTabletMargin = new Thickness(30, 135, 30, 0);
        private readonly Thickness _portraitTabletMargin = new Thickness(30, 195, 30, 0);
        private readonly Thickness _phoneMargin = new Thickness(20, 74, 20, 0);

        public OrganizationSelectionPage()
        {
            this.ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IOrganizationSelectionViewModel>();
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.ViewModel is OrganizationSelectionViewModel vm)
            {
                if (vm.AllowPageToClose)
                {
                    vm.CloseCommand.Execute(null);
                }
            }

            // Returning true stops the default back navigation, so the page leaves only through
            // CloseCommand.
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Any other orientation value leaves the previous margin in place.
            switch (this.DeviceOrientation)
            {
                case ChartBuilder.Core.Enum.DeviceOrientation.Landscape:
                    // Phones use one margin in both orientations, while tablets get a smaller top
                    // inset in landscape (135) than in portrait (195).
                    _contentGrid.Margin = Device.Idiom == TargetIdiom.Phone ? _phoneMargin : _landscapeTabletMargin;
                    break;
                case ChartBuilder.Core.Enum.DeviceOrientation.Portrait:
                    _contentGrid.Margin = Device.Idiom == TargetIdiom.Phone ? _phoneMargin : _portraitTabletMargin;
                    break;
            }
        }
    }
}
