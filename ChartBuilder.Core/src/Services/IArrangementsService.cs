/*
 * Async create, list, get, update and delete for arrangements in a library, an arrangement being a
 * title plus a list of SetlistSongSection items; results come back as ArrangementDetailResult,
 * ArrangementListResult or LogicResultBase.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IArrangementsService
	{
		Task<ArrangementDetailResult> CreateAsync (int libraryID, string title, IList<SetlistSongSection> sections);
		/// <summary>
		/// Takes the selected arrangement's ID, title and version along with the library;
		/// shouldRefresh defaults to false.
		/// </summary>
		Task<ArrangementListResult> GetListAsync (int libraryID, int selectedArrangementID, string selectedArrangementTitle, int selectedArrangementVersion, bool shouldRefresh = false);
		Task<ArrangementDetailResult> GetAsync (int arrangementID, bool restoreFromCloud = false);
		Task<ArrangementDetailResult> UpdateAsync (int arrangementID, int libraryID, string title, IList<SetlistSongSection> sections);
		Task<LogicResultBase> DeleteAsync (int arrangementID);
	}
}
