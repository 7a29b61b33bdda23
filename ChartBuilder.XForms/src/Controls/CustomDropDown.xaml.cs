/*
 * Code-behind for a XAML-compiled control; the constructor only loads its markup through
 * InitializeComponent.
 */
using System.Runtime.CompilerServices;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomDropDown
    {
        public CustomDropDown()
        {
            InitializeComponent();
        }
    }
}
