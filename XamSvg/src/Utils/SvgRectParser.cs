/*
 * Draws one SVG rect onto a canvas. It resolves position and size, works out the corner radii, and
 * then fills and strokes through the shared paint. Before each pass it applies any gradient over
 * the shape's zone. The computed bounds grow only when something was actually drawn.
 */
using System;
using Android.Graphics;
using XamSvg.Internals;
using XamSvg.Shared.Utils;

namespace XamSvg.Utils
{
    static class SvgRectParser
    {
        internal static void Parse(SVGProperties properties, Canvas canvas, SVGPaint paint, RectF pRect)
        {
            // Get width/height attributes
            float x;
            // A true return scales the value by the canvas width. For example, 0.5 on a
            // 200-pixel-wide canvas gives x = 100. The y and height values below use the canvas
            // height instead.
            if (properties.GetFloatOrPercent("x", 0f, out x))
            {
                x *= canvas.Width;
            }

            float y;
            if (properties.GetFloatOrPercent("y", 0f, out y))
            {
                y *= canvas.Height;
            }

            float width;
            if (properties.GetFloatOrPercent("width", 0f, out width))
            {
                width *= canvas.Width;
            }

            float height;
            if (properties.GetFloatOrPercent("height", 0f, out height))
            {
                height *= canvas.Height;
            }

            // The caller's pRect is overwritten in place with left, top, right and bottom edges,
            // not with width and height.
            pRect.Set(x, y, x + width, y + height);

            // Get radius parameters
            // float? takes care of default value - like null
            var rxLength = properties.getFloatAttribute("rx");
            var ryLength = properties.getFloatAttribute("ry");

            // A negative radius is treated the same as an absent one.
            bool isRxNotNull = (rxLength != null && rxLength.Value >= 0f);
            bool isRyNotNull = (ryLength != null && ryLength.Value >= 0f);
            var hasRoundedCorners = isRxNotNull || isRyNotNull;

            float roundWidth;
            float roundHeight;
            // Each radius is clamped to half the matching side. When only one radius is given, the
            // other copies it after clamping against that side. For example, rx=30 on a 40-wide
            // rect gives 20 for both.
            if (isRxNotNull && isRyNotNull)
            {
                roundWidth = Math.Min(rxLength.Value, width * 0.5f);
                roundHeight = Math.Min(ryLength.Value, height * 0.5f);
            }
            else if (isRxNotNull)
            {
                roundHeight = roundWidth = Math.Min(rxLength.Value, width * 0.5f);
            }
            else if (isRyNotNull)
            {
                roundHeight = roundWidth = Math.Min(ryLength.Value, height * 0.5f);
            }
            else
            {
                roundWidth = 0f;
                roundHeight = 0f;
            }

            // The gradient zone uses x, y, width and height, unlike the edge form of pRect.
            var zone = new PclRectangleF(x, y, width, height);
            bool drawFill = paint.setFill(properties);
            if (drawFill)
            {
                paint.ApplyGradient(zone);
                if (hasRoundedCorners)
                {
                    canvas.DrawRoundRect(pRect, roundWidth, roundHeight, paint.getPaint());
                }
                else
                {
                    canvas.DrawRect(pRect, paint.getPaint());
                }
            }

            bool drewBorder = paint.setStroke(properties);
            if (drewBorder)
            {
                paint.ApplyGradientOnStroke(zone);
                if (hasRoundedCorners)
                {
                    canvas.DrawRoundRect(pRect, roundWidth, roundHeight, paint.getPaint());
                }
                else
                {
                    canvas.DrawRect(pRect, paint.getPaint());
                }
            }

            // Bounds are widened only when a fill or stroke was drawn, so a rect that draws
            // nothing leaves them unchanged.
            if (drewBorder || drawFill)
                paint.ensureComputedBoundsInclude(x, y, width, height);
        }
    }
}
