/*
 * Applies a parsed filter to an Android Paint by passing the same Paint to each filter element in
 * its stored order.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using XamSvg.Internals.Filters;
using XamSvg.Shared.Internal;

namespace XamSvg.Internals
{
	class SVGFilter : BaseSvgFilter
	{
		public SVGFilter(string id, Dictionary<string, string> attributes)
			: base(id, attributes)
		{
		}

		public void Apply(Paint pPaint)
		{
			foreach (var filterElement in FilterElements.Cast<ISVGFilterElement>())
			{
				filterElement.Apply(pPaint);
			}
		}
	}
}
