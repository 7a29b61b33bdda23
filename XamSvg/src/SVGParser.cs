/*
 * Turns SVG text into an Svg. A stream is wrapped in a text reader, and a DroidSvgHandler carrying
 * the color mapper and viewport transform is filled by the shared parser helper. The handler's Svg
 * is returned only when parsing succeeds. Embedded resources are opened separately as streams that
 * callers can then pass in.
 */
using System.IO;
using System.Threading;
using System.Xml;
using XamSvg.Shared.Internal;
using XamSvg.Shared.Utils;

namespace XamSvg
{
	public class SVGParser
	{
        /// <summary>
        /// These settings are shared by every parse. DTDs, comments, whitespace and processing
        /// instructions are skipped, and no XmlResolver is set.
        /// </summary>
        internal static readonly XmlReaderSettings GlobalXmlReaderSettings = new XmlReaderSettings
		{
			DtdProcessing = DtdProcessing.Ignore,
			IgnoreComments = true,
			IgnoreWhitespace = true,
			IgnoreProcessingInstructions = true,
			CheckCharacters = false,
			ValidationType = ValidationType.None,
			XmlResolver = null,
			Async = true
		};

		public static Svg ParseSvgFromStream(Stream stream, ISvgColorMapper colorMapper, IMatrix viewportTransform, CancellationToken cancel)
		{
			// The encoding is taken from a byte-order mark when one is present. Disposing the
			// reader also disposes the caller's stream.
			using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true))
				return ParseSvgFromReader(reader, colorMapper, viewportTransform, cancel);
		}

	    public static Svg ParseSvgFromReader(TextReader reader, ISvgColorMapper colorMapper, IMatrix viewportTransform,
	        CancellationToken cancel)
	    {
	        var handler = new DroidSvgHandler
	        {
	            ColorMapper = colorMapper,
	            ViewportTransform = viewportTransform
	        };

	        // When the helper returns false, the result is null rather than a partly built Svg.
	        if (SvgParserHelper.ParseSvgFromReader(reader, handler, cancel, GlobalXmlReaderSettings))
	            return handler.Svg;

	        return null;
	    }

        public static Stream GetStreamFromEmbeddedResources(string embeddedResource)
        {
            try
            {
                return SvgParserHelper.GetStreamFromEmbeddedResources(embeddedResource);
            }
            catch (EmbeddedResourceException e)
            {
                // A failing resource lookup is logged under the "svg" tag and returned as null, so
                // callers must check the result before parsing.
                Android.Util.Log.Error("svg", e.Message);
                return null;
            }
        }
	}
}
