/*
 * Packs the values needed to open a chart preview page and flattens them into a string dictionary
 * of navigation parameters keyed by property name.
 */
using System.Collections.Generic;
using System.Globalization;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Pages
{
	public class ChartPreviewPageNavigationArgs
	{
		public ChartPreviewPageNavigationArgs(
			int chartID,
			int version,
			ChartContentType contentType,
			bool isPlaceholder = false,
			string placeholderAlbumUrl = null,
			int? placeholderSongID = null,
			bool isSetlistBuilder = false,
			bool isSongContentBlocked = false
			)
		{
			ChartID = chartID;
			Version = version;
			ContentType = contentType;
			IsPlaceholder = isPlaceholder;
			PlaceholderAlbumUrl = placeholderAlbumUrl;
			PlaceholderSongID = placeholderSongID;
			IsSetlistBuilder = isSetlistBuilder;
			IsSongContentBlocked = isSongContentBlocked;
		}

		public int ChartID { get; }
		public int Version { get; }
		public int? PlaceholderSongID { get; }
		public ChartContentType ContentType { get; }
		public bool IsPlaceholder { get; }
		public bool IsSongContentBlocked { get; }
		/// <summary>
		/// This and IsSetlistBuilder are the only settable members, so they can still be changed
		/// after construction, before ToNavigationArgs reads them.
		/// </summary>
		public string PlaceholderAlbumUrl { get; set; }
		public bool IsSetlistBuilder { get; set; }

		public Dictionary<string, string> ToNavigationArgs()
		{
			// Keys come from nameof, so renaming a property renames its key. Integers use the
			// invariant culture, so the digits do not depend on device locale. Booleans become
			// "True" or "False", and the enum becomes its member name.
			Dictionary<string, string> dict = new Dictionary<string, string>()
			{
				{ nameof(ChartID), ChartID.ToString(CultureInfo.InvariantCulture) },
				{ nameof(Version), Version.ToString(CultureInfo.InvariantCulture) },
				{ nameof(ContentType), ContentType.ToString() },
				{ nameof(IsPlaceholder), IsPlaceholder.ToString() },
				{ nameof(PlaceholderAlbumUrl), PlaceholderAlbumUrl },
				{ nameof(IsSetlistBuilder), IsSetlistBuilder.ToString() },
				{ nameof(IsSongContentBlocked), IsSongContentBlocked.ToString() }
			};

			// A null song ID leaves out the key entirely, whereas PlaceholderAlbumUrl is always
			// added, even when its value is null.
			if (PlaceholderSongID.HasValue)
				dict.Add(nameof(PlaceholderSongID), PlaceholderSongID?.ToString(CultureInfo.InvariantCulture));

			return dict;
		}
	}
}
