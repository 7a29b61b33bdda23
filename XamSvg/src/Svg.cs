/*
 * Holds a rendered Picture together with two rectangles. The setters are private, so the values
 * are assigned only by the constructor.
 */
using Android.Graphics;
using Android.Util;
using XamSvg.Internals;
using XamSvg.Shared.Internal;
using XamSvg.Shared.Utils;
using XamSvg.Utils;

namespace XamSvg
{
	public class Svg
	{
		public Svg(Picture pPicture, RectF pBounds, RectF pComputedBounds)
		{
			Picture = pPicture;
			Bounds = pBounds;
			ComputedBounds = pComputedBounds;
		}

		public Picture Picture { get; private set; }

		public RectF Bounds { get; private set; }

		public RectF ComputedBounds { get; private set; }
	}
}
