/*
 * Keeps a Forms entry just wide enough for its text by measuring the text with an Android paint
 * and writing the result into WidthRequest. Measurement reruns whenever the text or the font size
 * changes, using the font family captured when the element was attached.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using ChartBuilder.XForms.Droid.Controls;
using ChartBuilder.XForms.Controls;
using TextView = Android.Widget.TextView;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class AutoSizeEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Added to every measured width, so an empty entry still requests 8.
        /// </summary>
        public const int WIDTH_PADDING = 8;

        private string _fontName;

        public AutoSizeEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.TextChanged -= Entry_TextChanged;
            }
            if (e.NewElement == null) { return; }

            // Removes the drawable the native EditText draws behind its text.
            Control.Background = null;
            e.NewElement.TextChanged += Entry_TextChanged;
            // The font family is read only here, so later FontFamily changes do not affect
            // measurement.
            _fontName = e.NewElement.FontFamily;
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Entry.FontSizeProperty.PropertyName)
            {
                SizeToContent();
            }
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SizeToContent();
        }
        private void SizeToContent()
        {
            string xChar = "x";

            var tvTemp = new TextView(Android.App.Application.Context);

            tvTemp.Typeface = GetTypeface(_fontName);
            // Element.FontSize is passed as a pixel size.
            tvTemp.SetTextSize(ComplexUnitType.Px, (float)Element.FontSize);

            var length = string.IsNullOrEmpty(Element.Text) ? 0 : Element.Text.Length;

            int wid = 0;
            if (length > 0)
            {
                var rect = new Rect();
                var textPaint = tvTemp.Paint;
                var xPad = 0;
                var str = Element.Text;
                // Text bounds cover only drawn glyphs, so a trailing space would add no width. An
                // "x" is appended and its width subtracted afterward: for "ab ", "ab x" is
                // measured and the width of "x" removed, which leaves room for the space.
                if (Element.Text.Substring(length - 1, 1) == " ")
                {
                    textPaint.GetTextBounds(xChar, 0, 1, rect);

                    xPad = rect.Width();

                    str += xChar;
                    length++;
                }

                textPaint.GetTextBounds(str, 0, length, rect);
                wid = rect.Width();
                wid -= xPad;
            }

            // Null or empty text leaves wid at 0, so the request is just WIDTH_PADDING.
            Element.WidthRequest = wid + WIDTH_PADDING;
        }

        private static Typeface GetTypeface(string fontName)
        {
            if (string.IsNullOrWhiteSpace(fontName))
            {
                return Typeface.Default;
            }

            return Typeface.Create(fontName, TypefaceStyle.Normal);
        }
    }
}
