/*
 * Declares the bindable property through which a chart view model reaches this preferences view.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartPreferencesView : ContentView
    {
        /// <summary>
        /// Defaults to null until a binding supplies a view model; the one-way mode carries source
        /// changes into the view but never writes back.
        /// </summary>
        public static BindableProperty ChartViewModelProperty =  BindableProperty.Create("ChartViewModel", typeof(IChartViewModel), typeof(ChartPreferencesView), null, BindingMode.OneWay);
    }
}
