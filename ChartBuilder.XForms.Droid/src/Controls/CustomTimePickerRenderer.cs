/*
 * Replaces the native time picker's background with a plain GradientDrawable that has a zero-width
 * transparent stroke and no fill color, so the default field background is not drawn.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using ChartBuilder.XForms.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomTimePickerRenderer : TimePickerRenderer
    {
        public CustomTimePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            // Nothing to style when the element is being detached.
            if (e.NewElement == null) { return; }

            if (Control != null)
            {
                var gd = new GradientDrawable();
                gd.SetStroke(0, Android.Graphics.Color.Transparent);
                Control.SetBackground(gd);
            }
        }
    }
}
