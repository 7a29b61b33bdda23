/*
 * GetChartSettingsID and GetDefault are synchronous; the rest are async and work on
 * ChartAttributeSettings by int ID or, for UpdateChartSettingsIDAsync, an ID plus a chart and
 * setlist song.
 */
using ChartBuilder.Core.Domain;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IChartSettingsService
	{
		int GetChartSettingsID (Chart chart, SetlistSong setlistSong);
		Task<ChartAttributeSettings> GetAsync (int id);
		Task DeleteAsync (int id);
		Task SaveAsync (ChartAttributeSettings settings);
		ChartAttributeSettings GetDefault (Chart chart, SetlistSong setlistSong);
		Task UpdateChartSettingsIDAsync (int chartSettingIDToUpdate, Chart chart, SetlistSong setlistSong);
	}
}
