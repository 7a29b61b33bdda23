/*
 * A bottom sheet that takes a rehearsal mix view model from the IoC container as its binding
 * context, then disposes that model and two named child views in Dispose.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RehearsalMixView : BottomSheet
    {
        private IRehearsalMixViewModel _viewModel { get; }

        public RehearsalMixView()
        {
            InitializeComponent();

            // The instance is not cached by the container, so this view owns it and releases it in
            // Dispose.
            BindingContext = _viewModel = SimpleIoc.Default
                .GetInstanceWithoutCaching<IRehearsalMixViewModel>();
        }

        public void Dispose()
        {
            _viewModel.Dispose();
            _defaultView.Dispose();
            _phoneView.Dispose();
        }
    }
}
