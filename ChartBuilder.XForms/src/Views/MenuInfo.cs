/*
 * Groups a menu element with an animation type and X and Y translation offsets, without any logic.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class MenuInfo
    {
        public VisualElement Menu { get; set; }
        public AnimationType AnimationType { get; set; }
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
    }
}
