/*
 * Loads the app's colour palette, declared in the paired XAML, into a resource dictionary.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Resources
{
    public partial class Colors : ResourceDictionary
    {
        public Colors() => InitializeComponent();
    }
}
