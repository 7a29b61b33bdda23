using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Annotations;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabletAnnotationsToolbarView : ContentView
    {
        public TabletAnnotationsToolbarView()
        {
            InitializeComponent();

            Application.Current.RequestedThemeChanged += async (s, a) =>
            {
                await Task.Delay(300);
                var bcontext = stackLayout.BindingContext;
                stackLayout.BindingContext = null;
                stackLayout.BindingContext = bcontext;
            };
        }

        IAnnotationsViewModel _viewModel { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _viewModel = (IAnnotationsViewModel)BindingContext;
        }

        void Popup_Closed(object sender, EventArgs e) => _viewModel.IsEditing = false;
    }
}
