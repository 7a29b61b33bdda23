/*
 * Code-behind for a StackLayout whose child controls are declared in its paired XAML markup.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartKeySettingsView : StackLayout
    {
        public ChartKeySettingsView()
        {
            // Child controls named in the XAML are null until this generated call runs.
            InitializeComponent();
        }
    }
}
