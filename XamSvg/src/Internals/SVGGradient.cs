/*
 * Turns a parsed linear or radial gradient into an Android Shader for a given shape zone. Stops
 * are built lazily on first use. Coordinates are read as fractions of the zone unless
 * gradientUnits is userSpaceOnUse. A gradientTransform, whether the gradient's own or one
 * inherited from a parent gradient, is cached and set as the shader's local matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using Java.Lang;
using Math = System.Math;

using XamSvg.Shared.Internal;
using XamSvg.Shared.Utils;
using XamSvg.Internals.Utils;

namespace XamSvg.Internals
{
	public class SVGGradient : BaseSvgGradient
	{
        /// <summary>
        /// Indexed by the integer value of mTileMode, so the order here decides which Android mode
        /// each value selects.
        /// </summary>
        static readonly Shader.TileMode[] tileModes = { Shader.TileMode.Clamp, Shader.TileMode.Mirror, Shader.TileMode.Repeat };

        /// <summary>
        /// Once this cached transform is set, GetTransform returns it without parsing again.
        /// </summary>
        Matrix mMatrix;

	    public SVGGradient(string pId, bool pLinear, Dictionary<string, string> pAttributes)
            : base (pId, pLinear, pAttributes)
		{
		}

        public Shader getShader(PclRectangleF zone)
		{
			return createShader(zone);
		}

        Shader createShader(PclRectangleF zone)
		{
		    if (!mSvgGradientStopsBuilt)
		        BuildSvgGradientStopsArrays();

		    Shader shader;
			Shader.TileMode tileMode = GetTileMode();
			bool useUserSpace = (mSvgAttributes.getStringAttribute("gradientUnits", true) == "userSpaceOnUse");
			if (mLinear)
			{
				float x1, y1, x2, y2;

				mSvgAttributes.GetFloatOrPercent("x1", true, 0f, out x1);
				mSvgAttributes.GetFloatOrPercent("y1", true, 0f, out y1);
				mSvgAttributes.GetFloatOrPercent("x2", true, 1f, out x2);
				mSvgAttributes.GetFloatOrPercent("y2", true, 0f, out y2);

				if (!useUserSpace)
				{
					// Bounding-box example: zone X=10, Width=200 and x1=0.25 give 10 + 200 × 0.25
					// = 60.
					x1 = zone.X + (zone.Width * x1);
					y1 = zone.Y + (zone.Height * y1);
					x2 = zone.X + (zone.Width * x2);
					y2 = zone.Y + (zone.Height * y2);
				}

				shader = new LinearGradient(x1, y1, x2, y2, mSvgGradientStops.Select(c => (int)c.mColor).ToArray(),
				mSvgGradientStops.Select(c => c.mOffset).ToArray(), tileMode);
			}
			else
			{
				// http://www.w3.org/TR/SVG/pservers.html#RadialGradientElementCXAttribute
				float cx = mSvgAttributes.getFloatAttribute("cx", true, 0.5f);
				float cy = mSvgAttributes.getFloatAttribute("cy", true, 0.5f);
				float r = mSvgAttributes.getFloatAttribute("r", true, 0.5f);
				if (!useUserSpace)
				{
					cx = zone.X + (zone.Width * cx);
					cy = zone.Y + (zone.Height * cy);
					// The radius scales by the zone width only, so a non-square zone still gets a
					// circular gradient sized to its width.
					r = zone.Width * r;
				}

				shader = new RadialGradient(cx, cy, // in percent [0..1]
						r, // in percent [0..1]
						mSvgGradientStops.Select(c => (int)c.mColor).ToArray(),
						mSvgGradientStops.Select(c => c.mOffset).ToArray(), tileMode);
			}

			mMatrix = GetTransform();
			if (mMatrix != null)
			{
				shader.SetLocalMatrix(mMatrix);
			}

			return shader;
		}

		Shader.TileMode GetTileMode()
		{
			return tileModes[(int)mTileMode];
		}

        Matrix GetTransform()
		{
			if (mMatrix != null)
				return mMatrix;

			var transformString = mSvgAttributes.getStringAttribute("gradientTransform", false);
			if (transformString != null)
			{
				mMatrix = SVGTransformParser.ParseTransform(transformString);
				return mMatrix;
			}

			// Without its own gradientTransform, the transform comes from the parent chain, which
			// must consist of SVGGradient instances. The result is null when there is no parent.
			return ((SVGGradient)mParent)?.GetTransform();
		}
	}
}
