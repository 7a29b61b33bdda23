/*
 * Turns stored annotations into SkiaSharp output. A drawing annotation becomes an SKPath plus a
 * stroke paint chosen by its tool. A text annotation becomes a text paint and glyphs drawn at its
 * position. GetPath and Overlaps rebuild a text annotation's outline so a touch point can be
 * hit-tested against it.
 */
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ChartBuilder.Core.Annotations
{
    using Color = Xamarin.Forms.Color;

    public static class AnnotationExtensions
    {
        public static SKPaint ToSKPaint(this DrawingAnnotation annotation, float scale = 1f)
        {
            var color = Color.FromHex(annotation.HexColor);
            return annotation.DrawingTool.ToSKPaint(color, annotation.StrokeWidth * scale);
        }

        public static void Draw(this DrawingAnnotation annotation, SKCanvas canvas, double startY = 0d,
            float xScale = 1f, float yScale = 1f, float strokeScale = 1f)
        {
            using (var path = annotation.Path.MovePoints(startY).ToSKPath(xScale, yScale))
            using (var paint = annotation.ToSKPaint(strokeScale))
            {
                canvas.DrawPath(path, paint);
            }
        }

        public static SKPath ToSKPath(this DrawingPath path, float xScale = 1f, float yScale = 1f)
        {
            var skPath = new SKPath();

            // Stored SVG path data takes priority over the point list; it is scaled by xScale and
            // yScale as the points are.
            if (!string.IsNullOrEmpty(path.SvgPathData))
            {
                skPath.Dispose();
                skPath = SKPath.ParseSvgPathData(path.SvgPathData);
                skPath.Transform(SKMatrix.CreateScale(xScale, yScale));
            }
            else if (path.Points.Count > 0)
            {
                var start = path.Points.First();
                skPath.MoveTo(new SKPoint((float)start.X * xScale, (float)start.Y * yScale));

                for (int i = 1; i < path.Points.Count; i++)
                {
                    var point = path.Points[i];
                    skPath.LineTo(new SKPoint((float)point.X * xScale, (float)point.Y * yScale));
                }
            }

            return skPath;
        }

        public static SKPaint ToSKPaint(this TextAnnotation annotation, float scale = 1f)
        {
            return new SKPaint
            {
                TextSize = annotation.FontSize * scale,
                Color = Color.FromHex(annotation.HexColor).ToSKColor(),
                IsAntialias = true
            };
        }

        public static void Draw(this TextAnnotation annotation, SKCanvas canvas, double startY = 0d,
            float xScale = 1f, float yScale = 1f, float sizeScale = 1f)
        {
            using (var paint = annotation.ToSKPaint(sizeScale))
            {
                float x = (float)(annotation.Position.X * xScale);
                // Unlike x, y is offset by startY before scaling. For example, a note at Y 500 with
                // startY 400 and yScale 2 is drawn at y 200.
                float y = (float)(annotation.Position.Y - startY);
                y *= yScale;
                canvas.DrawText(annotation.Text, x, y, paint);
            }
        }

        public static SKPath GetPath(this TextAnnotation annotation, float scale, double startY = 0d)
        {
            // The outline is built at font scale 1 from the unscaled position, and then the whole
            // path, including the startY offset, is multiplied by scale. Callers must therefore
            // pass touch points in that same scaled space.
            using (var paint = annotation.ToSKPaint(1f))
            {
                double y = annotation.Position.Y - startY;
                var path = paint.GetTextPath(annotation.Text, (float)annotation.Position.X, (float)y);
                path.Transform(SKMatrix.CreateScale(scale, scale));
                return path;
            }
        }

        public static bool Overlaps(this TextAnnotation annotation, float x, float y, float scale, double startY = 0d)
        {
            using (var path = annotation.GetPath(scale, startY))
            {
                // Only the bounding rectangle is tested, so a point in the gap between letters still
                // counts as a hit.
                return path.Bounds.Contains(x, y);
            }
        }
    }
}
