/*
 * Converts between System.Drawing colours and SkiaSharp colours through their packed 32-bit ARGB
 * value, so alpha and every channel carry over in both directions.
 */
using System.Drawing;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Extensions
{
    public static class ColorExtensions
    {
        public static SkiaSharp.SKColor ToSKColor(this Color color)
        {
            return (uint)color.ToArgb();
        }

        public static Color ToDrawingColor(this SkiaSharp.SKColor color)
        {
            return Color.FromArgb((int)(uint)color);
        }
    }
}
