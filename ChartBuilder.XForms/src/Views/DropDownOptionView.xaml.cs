/*
 * Code-behind for a Xamarin.Forms content view whose content is declared in XAML.
 */
using ChartBuilder.XForms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class DropDownOptionView : ContentView
    {
        public DropDownOptionView()
        {
            // Loads the XAML-declared elements; they are unavailable before this runs.
            InitializeComponent();
        }
    }
}
