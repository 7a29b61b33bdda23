/*
 * Opens a font from the app's Android assets through the current activity and returns it as a
 * SkiaSharp typeface, disposing the asset stream afterward.
 */
using ChartBuilder.XForms.Droid.Extensions;
using ChartBuilder.XForms.Services;
using SkiaSharp;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Services
{
    public class SkiaFontHelperService : ISkiaFontHelperService
    {
        public SKTypeface GetSkiaTypefaceFromAssetFont(string font)
        {
            using var stream = Platform.CurrentActivity.Assets.Open(font);

            return stream.ToSkiaTypeFace();
        }
    }
}
