/*
 * Builds the anti-aliased stroke paint for a drawing tool. Pens keep the given color and width.
 * The eraser paints transparent with the Src blend mode. The highlighter gets a fresh paint with
 * reduced alpha.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ChartBuilder.Core.Annotations
{
    using Color = Xamarin.Forms.Color;

    public static class DrawingToolExtensions
    {
        public static SKPaint ToSKPaint(this DrawingTool drawingTool, Color color, float strokeWidth)
        {
            var skColor = color.ToSKColor();
            var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = skColor,
                StrokeWidth = strokeWidth
            };

            if (drawingTool == DrawingTool.Eraser)
            {
                paint.Color = SKColors.Transparent;
                // Src replaces destination pixels instead of blending with them, so the
                // transparent stroke clears whatever lies beneath it rather than drawing nothing.
                paint.BlendMode = SKBlendMode.Src;
            }
            else if (drawingTool == DrawingTool.Highlighter)
            {
                const double transparency = 0.7;
                // A transparency of 0.7 gives (byte)(255 * 0.3) = 76, because 76.5 truncates to
                // 76.
                byte alpha = (byte)(255d * (1d - transparency));
                paint.Dispose();
                paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = skColor.WithAlpha(alpha),
                    StrokeWidth = strokeWidth
                };
            }

            return paint;
        }
    }
}
