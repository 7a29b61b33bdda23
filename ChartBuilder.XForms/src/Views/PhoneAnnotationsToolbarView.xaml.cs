/*
 * Code-behind for a content view whose layout is declared in XAML.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class PhoneAnnotationsToolbarView : ContentView
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared content; without it the view stays empty.
        /// </summary>
        public PhoneAnnotationsToolbarView() => InitializeComponent();
    }
}
