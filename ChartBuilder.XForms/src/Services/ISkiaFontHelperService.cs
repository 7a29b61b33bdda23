/*
 * Maps a font name string to a SkiaSharp SKTypeface.
 */
using SkiaSharp;

namespace ChartBuilder.XForms.Services
{
    public interface ISkiaFontHelperService
    {
        SKTypeface GetSkiaTypefaceFromAssetFont(string font);
    }
}
