/*
 * Declares chart retrieval and requests: song sections and full charts by ID with optional version
 * and custom arrangement, requests for an existing or new song's chart, cloud, purchased and PDF
 * chart lists, and lookups from the API, the repository or a setlist song.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Enum;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IChartService
	{
		/// <summary>
		/// contentType defaults to DralalioChart, version to 0 and customArrangement to null.
		/// </summary>
		Task<ChartResult> GetSongSectionsAsync (int songID, ChartContentType contentType = ChartContentType.DralalioChart, int version = 0, List<SetlistSongSection> customArrangement = null);

		/// <summary>
		/// Every parameter after chartID is optional: contentType defaults to DralalioChart, the
		/// IDs and version to 0, the flags to false and customArrangement to null.
		/// </summary>
		Task<ChartResult> GetChartAsync (int chartID, ChartContentType contentType = ChartContentType.DralalioChart, int version = 0, int songID = 0, int setlistSongID = 0, int setlistSongLanguageID = 0, bool isPlaceholder = false, bool isSetlistDemoChart = false, List<SetlistSongSection> customArrangement = null, bool shouldForceUpdate = false);
		Task RequestChartAsync (int songID);
		Task RequestNewSongChartAsync (string title, string artist, string album);
		Task<CloudChartListResult> GetCloudChartListAsync ();
		Task<PurchasedChartListResult> GetPurchasedChartListAsync ();
		Task<ChartResult> GetChartFromApiAsync (ChartContentType contentType, bool isPlaceholder, int chartID = 0, int songID = 0);
		/// <summary>
		/// Returns a bare Chart rather than a ChartResult, as does GetChartFromSetlistSongAsync.
		/// </summary>
		Task<Chart> GetChartFromRepositoryAsync (int chartLanguageID, int songID);
		Task<Chart> GetChartFromSetlistSongAsync (SetlistSong setlistSong, bool isDemoSetlist, bool isSubscribed, bool shouldForceUpdateLocal = false);
		/// <summary>
		/// forceUpdate defaults to false.
		/// </summary>
		Task<PdfListResult> GetPdfListAsync (int libraryID, ChartContentType contentType, bool forceUpdate = false);

		/// <summary>
		/// progressUpdateFrequency defaults to 33 and progress to null; the result is a sequence of
		/// strings.
		/// </summary>
		Task<IEnumerable<string>> GetPdfChartFilesAsync (int id, int progressUpdateFrequency = 33, IProgress<double> progress = null);
	}
}
