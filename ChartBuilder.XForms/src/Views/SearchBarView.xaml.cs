/*
 * Code-behind for a XAML content view whose only work is loading its compiled markup when
 * constructed.
 */
using ChartBuilder.XForms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchBarView : ContentView
    {
        public SearchBarView()
        {
            InitializeComponent();
        }
    }
}
