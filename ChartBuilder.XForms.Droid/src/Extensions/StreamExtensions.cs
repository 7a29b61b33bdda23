/*
 * Copies a stream into memory and rewinds it so SkiaSharp reads the font from the start.
 */
using System.IO;
using SkiaSharp;

namespace ChartBuilder.XForms.Droid.Extensions
{
    public static class StreamExtensions
    {
        public static SKTypeface ToSkiaTypeFace(this Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Flush();
            ms.Position = 0;
            return SKTypeface.FromStream(ms);
        }
    }
}
