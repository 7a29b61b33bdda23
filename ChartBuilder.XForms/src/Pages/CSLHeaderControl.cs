/*
 * Heading of the church streaming licence part of the setlist details page.
 */
using ChartBuilder.Core.Resources;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    public class CSLHeaderControl : ContentView
    {
        public CSLHeaderControl()
        {
            var label = new Label { Text = AppResources.BillingChurchStreamingLicenseProductName, FontFamily = "BoldFont", FontSize = 18 };
            label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            Content = label;
        }
    }
}
