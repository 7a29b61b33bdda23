/*
 * Android renderer for CustomEntry that draws a rounded, filled background whose border takes the
 * validation color while ShowValidationBorder is set. When AcceptedCharacters is given, it limits
 * typing to those characters. The background is built when an element attaches and rebuilt when
 * either border property changes.
 */
using Android.Content;
using Android.Graphics.Drawables;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using ChartBuilder.XForms.Utility;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomEntryRenderer : EntryRenderer
   {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
            {
                // A BorderColor change only triggers a rebuild, because both colors come from app
                // resources.
                if (e.PropertyName == CustomEntry.ShowValidationBorderProperty.PropertyName ||
                    e.PropertyName == CustomEntry.BorderColorProperty.PropertyName)
                {
                    var isValid = !((CustomEntry)Element).ShowValidationBorder;
                    SetBackgroundAttributes(isValid);
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null) return;

            // A plain Entry, or a CustomEntry without the flag, gets the valid look.
            SetBackgroundAttributes(!(Element is CustomEntry validationEntry && validationEntry.ShowValidationBorder));

            if (Element is CustomEntry entry)
            {
                if (!string.IsNullOrWhiteSpace(entry.AcceptedCharacters))
                {
                    // Only the characters in this string can be typed.
                    Control.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance(entry.AcceptedCharacters);
                }
            }
        }

        private void SetBackgroundAttributes(bool isValid)
        {
            var backgroundShape = new GradientDrawable();
            var fillColor = ColorUtility.GetFromResource("TextEditorFillColor");
            var borderColor = fillColor;
            // When valid, the stroke matches the fill, so no border shows. The radius of 10 and
            // the stroke width of 1 are in pixels.
            if (!isValid)
            {
                borderColor = ColorUtility.GetFromResource("ValidationColor");
            }
            backgroundShape.SetColor(fillColor.ToAndroid());
            backgroundShape.SetCornerRadius(10);
            backgroundShape.SetStroke(1, borderColor.ToAndroid());
            Control.SetBackground(backgroundShape);
        }
    }
}
