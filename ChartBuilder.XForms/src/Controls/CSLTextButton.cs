/*
 * A plain text button of the setlist details page (e.g. "Learn more"), in the accent colour.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CSLTextButton : Button
    {
        public CSLTextButton()
        {
            BackgroundColor = Color.Transparent;
            FontSize = 16;
            HorizontalOptions = LayoutOptions.Start;
            SetDynamicResource(TextColorProperty, "AccentColor");
        }
    }
}
