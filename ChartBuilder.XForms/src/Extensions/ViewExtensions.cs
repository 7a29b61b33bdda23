/*
 * Animates a colour between two values by interpolating each channel linearly and passing each
 * frame to a callback. The animation is exposed as a Task that completes when the animation ends
 * or is aborted.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Extensions
{
    public static class ViewExtensions
    {
        public static Task<bool> AnimateColorTo(
            this VisualElement self,
            Color fromColor,
            Color toColor,
            Action<Color> callback,
            uint length = 250,
            Easing easing = null)
        {
            // With t running from 0 to 1, going from black to white at t = 0.5 gives 0.5 in R, G
            // and B.
            Func<double, Color> transform = (t) =>
                Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
                        fromColor.G + t * (toColor.G - fromColor.G),
                        fromColor.B + t * (toColor.B - fromColor.B),
                        fromColor.A + t * (toColor.A - fromColor.A));
            return ColorAnimation(self, "AnimateColorTo", transform, callback, length, easing);
        }

        public static void CancelColorToAnimation(this VisualElement self)
        {
            // This uses the same name as AnimateColorTo, so it stops whichever colour animation is
            // running on the element.
            self.AbortAnimation("AnimateColorTo");
        }

        static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();
            // The animation ticks every 16 ms; the second argument of the finish callback is the
            // cancelled flag, so the Task result is true when the animation was aborted.
            element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
