/*
 * A time picker subclass with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomTimePicker : TimePicker
    {
        public CustomTimePicker()
        {
        }
    }
}
