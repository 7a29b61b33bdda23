/*
 * Draws an SVG circle. The centre defaults to 0,0, and a missing or non-positive radius draws
 * nothing. Fill and then stroke are each drawn with any gradient laid over the circle's bounding
 * square.
 */
using Android.Graphics;
using XamSvg.Shared.Utils;

namespace XamSvg.Internals.Utils
{
	class SVGCircleParser
	{
		public static void Parse(SVGProperties pSVGProperties, Canvas pCanvas, SVGPaint pSVGPaint)
		{
			float centerX = pSVGProperties.getFloatAttribute("cx", 0f);
			float centerY = pSVGProperties.getFloatAttribute("cy", 0f);
			float? radius = pSVGProperties.getFloatAttribute("r");

			if (radius != null && radius > 0)
			{
				// Bounding square used for gradients. For example, cx=50, cy=40, r=10 gives x=40,
				// y=30, and a width and height of 20.
				var boundPaint = new PclRectangleF(centerX - radius.Value, centerY - radius.Value, radius.Value * 2, radius.Value * 2);

				bool isFillDrawable = pSVGPaint.setFill(pSVGProperties);
				if (isFillDrawable)
				{
					pSVGPaint.ApplyGradient(boundPaint);
					pCanvas.DrawCircle(centerX, centerY, radius.Value, pSVGPaint.getPaint());
				}

				bool isDrawBorder = pSVGPaint.setStroke(pSVGProperties);
				if (isDrawBorder)
				{
					pSVGPaint.ApplyGradientOnStroke(boundPaint);
					pCanvas.DrawCircle(centerX, centerY, radius.Value, pSVGPaint.getPaint());
				}

				if (isFillDrawable || isDrawBorder)
				{
					// The two opposite square corners are enough to cover the whole circle in the
					// computed bounds.
					pSVGPaint.ensureComputedBoundsInclude(centerX - radius.Value, centerY - radius.Value);
					pSVGPaint.ensureComputedBoundsInclude(centerX + radius.Value, centerY + radius.Value);
				}
			}
		}
	}
}
