/*
 * Scrolls a ScrollView to an element only when the element is not already fully inside the visible
 * horizontal range; null arguments do nothing.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Extensions
{
    public static class ScrollViewExtensions
    {
        public static Task ScrollToElementIfNotVisible(
            this ScrollView scrollView, VisualElement element, ScrollToPosition position = ScrollToPosition.Start, bool animated = true)
        {
            if (scrollView != null && element != null && !IsVisible(scrollView, element))
            {
                return scrollView.ScrollToAsync(element, position, animated);
            }

            return Task.CompletedTask;
        }

        public static bool IsVisible(this ScrollView scrollView, VisualElement element)
        {
            // Only the horizontal extent is checked: with ScrollX 100 and Width 300, an element at
            // X 350 with width 100 ends at 450, past 400, so it counts as not visible.
            return element.X >= scrollView.ScrollX &&
                   element.X + element.Width <= scrollView.ScrollX + scrollView.Width;
        }
    }
}
