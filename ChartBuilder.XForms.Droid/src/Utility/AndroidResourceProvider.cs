using System.Collections.Generic;
using Android.Graphics;
using ChartBuilder.Core;
using ChartBuilder.Core.Utility;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Utility
{
	public class AndroidResourceProvider : IAndroidResourceProvider
	{
		readonly Android.Content.Context _context;
        private Dictionary<int, Typeface> _fontCache;

        public AndroidResourceProvider()
		{
			_context = Platform.CurrentActivity;
            _fontCache = new Dictionary<int, Typeface>();
		}

        /// <summary>
        /// Gets the typeface from a font resource id. Fonts need to be cached for AOT to work properly.
        /// </summary>
        /// <returns>The font.</returns>
        /// <param name="fontResource">Font resource.</param>
		public Typeface GetFont(int fontResource)
		{
            Typeface font = null;
            if (_fontCache.ContainsKey(fontResource))
            {
                font = _fontCache[fontResource];
            }
            else
            {
                font = AndroidX.Core.Content.Resources.ResourcesCompat.GetFont(_context, fontResource);
			    _fontCache.Add(fontResource, font);
            }
             
            return font;
		}
	}
}
