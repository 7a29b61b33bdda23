/*
 * Refreshes the toolbar's bindings after the app theme changes by re-applying the stack layout's
 * binding context, and clears the view model's editing flag when the popup closes. The theme
 * handler is attached at construction and re-attached or detached as the parent changes.
 */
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

            Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
        }

        private async void OnRequestedThemeChanged(object s, AppThemeChangedEventArgs a)
        {
            await Task.Delay(300);
            var bcontext = stackLayout.BindingContext;
            // Clearing the context first makes the reassignment a real change, so the bindings are
            // evaluated again.
            stackLayout.BindingContext = null;
            stackLayout.BindingContext = bcontext;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Removing the handler first keeps at most one subscription, since the constructor
            // already added one.
            Application.Current.RequestedThemeChanged -= OnRequestedThemeChanged;
            if (Parent != null)
                Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
        }

        IAnnotationsViewModel _viewModel { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context leaves _viewModel null.
            _viewModel = (IAnnotationsViewModel)BindingContext;
        }

        void Popup_Closed(object sender, EventArgs e) => _viewModel.IsEditing = false;
    }
}
