/*
 * A date picker subclass with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker()
        {
        }
    }
}
