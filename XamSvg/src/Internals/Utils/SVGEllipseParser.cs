/*
 * Draws an SVG ellipse as an oval in the box defined by its centre and two radii. It fills and
 * then strokes, with any gradient spread over that box, and widens the computed bounds when
 * anything was drawn.
 */
using Android.Graphics;
using XamSvg.Shared.Utils;

namespace XamSvg.Internals.Utils
{
	class SVGEllipseParser
	{
		public static void parse(SVGProperties pSVGProperties, Canvas pCanvas, SVGPaint pSVGPaint, RectF pRect)
		{
			// The floats are wrapped after defaulting, so cx and cy are never null. Only a missing
			// rx or ry skips the ellipse.
			float? cx = new float?(pSVGProperties.getFloatAttribute("cx", 0f));
			float? cy = new float?(pSVGProperties.getFloatAttribute("cy", 0f));
			float? radiusx = pSVGProperties.getFloatAttribute("rx");
			float? radiusy = pSVGProperties.getFloatAttribute("ry");
			if ((cx != null) && (cy != null) && (radiusx != null) && (radiusy != null))
			{
				// The caller's pRect is overwritten with edges. For example, cx=50 and rx=20 give
				// left 30 and right 70.
				pRect.Set(cx.Value - radiusx.Value, cy.Value - radiusy.Value, cx.Value + radiusx.Value, cy.Value + radiusy.Value);
				var boundPaint = new PclRectangleF(pRect.Left, pRect.Top, pRect.Width(), pRect.Height());
				bool isFillDrawable = pSVGPaint.setFill(pSVGProperties);
				if (isFillDrawable)
				{
					pSVGPaint.ApplyGradient(boundPaint);
					pCanvas.DrawOval(pRect, pSVGPaint.getPaint());
				}

				bool isDrawBorder = pSVGPaint.setStroke(pSVGProperties);
				if (isDrawBorder)
				{
					pSVGPaint.ApplyGradientOnStroke(boundPaint);
					pCanvas.DrawOval(pRect, pSVGPaint.getPaint());
				}

				if (isFillDrawable || isDrawBorder)
				{
					pSVGPaint.ensureComputedBoundsInclude(cx.Value - radiusx.Value, cy.Value - radiusy.Value);
					pSVGPaint.ensureComputedBoundsInclude(cx.Value + radiusx.Value, cy.Value + radiusy.Value);
				}
			}
		}
	}
}
