/*
 * An editor that starts with a white background and black text.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
            BackgroundColor = Color.White;
            TextColor = Color.Black;
        }
    }
}
