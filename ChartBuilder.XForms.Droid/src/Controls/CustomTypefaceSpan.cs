/*
 * Text span that sets one typeface on the paint for both measuring and drawing, so the span's text
 * is laid out with the same font metrics it is drawn with.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomTypefaceSpan : MetricAffectingSpan
    {
        Typeface _typeface;

        public CustomTypefaceSpan(Typeface typeface)
        {
            _typeface = typeface;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            ApplyCustomTypeFace(ds, _typeface);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint, _typeface);
        }

        static void ApplyCustomTypeFace(Paint paint, Typeface tf)
        {
            paint.SetTypeface(tf);
        }
    }
}
