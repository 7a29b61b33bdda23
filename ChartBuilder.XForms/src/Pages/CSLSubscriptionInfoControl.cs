/*
 * Tells an organization without a church streaming licence what the licence is for.
 */
using ChartBuilder.Core.Resources;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    public class CSLSubscriptionInfoControl : ContentView
    {
        public CSLSubscriptionInfoControl()
        {
            var label = new Label { Text = AppResources.ChurchStreamingLicenseInfo, FontSize = 14 };
            label.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");
            Content = label;
        }
    }
}
