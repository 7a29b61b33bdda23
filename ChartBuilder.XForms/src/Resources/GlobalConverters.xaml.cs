/*
 * Builds the converter dictionary by loading its XAML-declared entries through
 * InitializeComponent.
 */
namespace ChartBuilder.XForms.Resources
{
    public partial class GlobalConverters : Xamarin.Forms.ResourceDictionary
    {
        public GlobalConverters()
        {
            this.InitializeComponent();
        }
    }
}
