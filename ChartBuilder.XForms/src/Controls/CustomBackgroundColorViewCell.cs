/*
 * A view cell subclass with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomBackgroundColorViewCell : ViewCell
    {
        public CustomBackgroundColorViewCell()
        {

        }

    }
}
