/*
 * Code-behind for a row view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UneditableItemRowView : TapCommandContentView
    {
        /// <summary>
        /// InitializeComponent builds the row's XAML-defined children; skipping it leaves the view
        /// empty.
        /// </summary>
        public UneditableItemRowView() => InitializeComponent();
    }
}
