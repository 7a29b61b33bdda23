// Stand-in for FFImageLoading.Svg.Forms: SvgCachedImage is a CachedImage, and SvgImageSource is a stream source whose stream is the SVG text of an embedded resource (drawing it is the platform renderer's work).
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }

    public class SvgImageSource : StreamImageSource
    {
        /// <summary>
        /// The SVG embedded in the assembly (the calling one when null) under resourceName; each key of
        /// replaceStringMap found in its text is replaced by its value. A missing resource gives a null stream.
        /// The size arguments are for the renderer that draws it.
        /// </summary>
        public static SvgImageSource FromResource(string resourceName, Assembly assembly = null, int width = 0, int height = 0,
            bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            return new SvgImageSource
            {
                Stream = _ => Task.FromResult(Open(assembly, resourceName, replaceStringMap))
            };
        }

        static Stream Open(Assembly assembly, string resourceName, Dictionary<string, string> replaceStringMap)
        {
            var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null || replaceStringMap == null || replaceStringMap.Count == 0)
                return stream;

            string svg;
            using (var reader = new StreamReader(stream))
                svg = reader.ReadToEnd();
            foreach (var pair in replaceStringMap)
                svg = svg.Replace(pair.Key, pair.Value);
            return new MemoryStream(Encoding.UTF8.GetBytes(svg));
        }
    }
}
