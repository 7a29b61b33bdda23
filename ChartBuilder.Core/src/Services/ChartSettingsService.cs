/*
 * Loads, saves, deletes and builds default per-chart display settings (keys, capo, annotation),
 * always under the User context set in the constructor. A settings record is identified either by
 * a setlist song ID or by a chart ID, as chosen by GetChartSettingsID. UpdateChartSettingsIDAsync
 * moves an existing record to a new owner by reading it with GetAsync, saving a copy and then
 * deleting the original.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Services
{
    public class ChartSettingsService : IChartSettingsService
    {
        private readonly ChartBuilder.Core.Data.IChartAttributeSettingsRepository _chartSettingsRepository;
        private readonly ChartBuilder.Core.Enum.ContextType _context;

        public ChartSettingsService(ChartBuilder.Core.Data.IChartAttributeSettingsRepository chartSettingRepository)
        {
            _chartSettingsRepository = chartSettingRepository;
            _context = ChartBuilder.Core.Enum.ContextType.User;
        }

        /// <summary>
        /// Returns null both when the repository finds nothing and when it throws; the exception is
        /// logged and not rethrown, so callers must treat null as no settings.
        /// </summary>
        public async Task<ChartBuilder.Core.Domain.ChartAttributeSettings> GetAsync(int id)
        {
            ChartBuilder.Core.Domain.ChartAttributeSettings settings = null;
            try
            {
                settings = await _chartSettingsRepository.GetAsync(id, _context);
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, string.Format("Exception occurred getting chart settings for chart ID [{0}]", id));
            }
            return settings;
        }

        /// <summary>
        /// A null settings object is ignored without logging; repository errors are not caught here
        /// and reach the caller.
        /// </summary>
        public async Task SaveAsync(ChartBuilder.Core.Domain.ChartAttributeSettings settings)
        {
            if (settings != null)
            {
                App.Logger().Trace(string.Format("save chart settings for chart[{0}] key[{1}] capo[{2}]", settings.ChartID, settings.CurrentKey, settings.CurrentCapoKey));
                await _chartSettingsRepository.SaveAsync(settings, _context);
            }
        }

        /// <summary>
        /// Starts from the chart's original key with no capo. A setlist song with a non-blank Key
        /// overrides both the original and the current key: for example, a chart in G placed in a
        /// setlist as A yields OriginalKey = CurrentKey = A.
        /// </summary>
        public ChartBuilder.Core.Domain.ChartAttributeSettings GetDefault(ChartBuilder.Core.Domain.Chart chart, ChartBuilder.Core.Domain.SetlistSong setlistSong)
        {
            var result = new ChartBuilder.Core.Domain.ChartAttributeSettings()
            {
                ChartID = chart.ID,
                OriginalKeyID = chart.OriginalKeyID,
                OriginalKey = chart.OriginalKey,
                CurrentKeyID = chart.OriginalKeyID,
                CurrentKey = chart.OriginalKey,
                CurrentCapoKey = string.Empty,
                SetlistSongID = setlistSong?.ID
            };

            if (!string.IsNullOrWhiteSpace(setlistSong?.Key))
            {
                result.CurrentKeyID = result.OriginalKeyID = setlistSong.KeyID;
                result.CurrentKey = result.OriginalKey = setlistSong.Key;
            }

            return result;
        }

        /// <summary>
        /// A setlist song's ID takes precedence, and the chart ID is used only when song is null.
        /// </summary>
        public int GetChartSettingsID(ChartBuilder.Core.Domain.Chart chart, ChartBuilder.Core.Domain.SetlistSong song)
        {
            if (song != null)
            {
                return song.ID;
            }
            return chart.ID;
        }

        public Task DeleteAsync(int id)
        {
            return _chartSettingsRepository.DeleteAsync(id, _context);
        }

        public async Task UpdateChartSettingsIDAsync(int chartSettingIDToUpdate, ChartBuilder.Core.Domain.Chart chart, ChartBuilder.Core.Domain.SetlistSong setlistSong)
        {
            var settings = await GetAsync(chartSettingIDToUpdate);
            if (settings == null)
            {
                return;
            }

            ChartBuilder.Core.Domain.ChartAttributeSettings result = new ChartBuilder.Core.Domain.ChartAttributeSettings()
            {
                ChartID = chart.ID,
                SetlistSongID = setlistSong?.ID,
                OriginalKeyID = settings.OriginalKeyID,
                OriginalKey = settings.OriginalKey,
                CurrentKeyID = settings.CurrentKeyID,
                CurrentKey = settings.CurrentKey,
                CurrentCapoKey = settings.CurrentCapoKey,
                CurrentAnnotationID = settings.CurrentAnnotationID
            };

            // Saving comes before deleting, so if SaveAsync throws the delete is never reached and
            // the original record remains.
            await SaveAsync(result);
            await DeleteAsync(chartSettingIDToUpdate);
        }
    }
}
