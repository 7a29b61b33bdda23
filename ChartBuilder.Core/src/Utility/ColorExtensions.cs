/*
 * Converts a comma-separated "r,g,b" or "r,g,b,a" string into an uppercase hex string, caching
 * each result by its exact input text.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ChartBuilder.Core.Utility
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Shared by all callers and only ever grows; "255,0,0" and "255, 0, 0" get separate
        /// entries even though they give the same hex.
        /// </summary>
        private static readonly Dictionary<string, string> _stringColorCache = new Dictionary<string, string>();
        public static string ToHexString(this string color)
        {
            //assumes color is r,g,b,a format
            if (_stringColorCache.ContainsKey(color))
            {
                return _stringColorCache[color];
            }

            var colorAsString = color.Split(',');
            var r = (int)float.Parse(colorAsString[0], CultureInfo.InvariantCulture);
            var g = (int)float.Parse(colorAsString[1], CultureInfo.InvariantCulture);
            var b = (int)float.Parse(colorAsString[2], CultureInfo.InvariantCulture);

            var hexString = r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
            if (colorAsString.Length > 3)
            {
                // Alpha is read as a 0 to 1 fraction and scaled. For example, "255,128,0,0.5"
                // gives FF8000 plus (int)127.5 = 127 = 7F, so "FF80007F". The RGB parts are
                // truncated, so "12.9" becomes 0C.
                var a = (int)(float.Parse(colorAsString[3], CultureInfo.InvariantCulture) * 255);
                hexString += a.ToString("X2");
            }
            _stringColorCache.Add(color, hexString);
            return hexString;
        }
    }
}
