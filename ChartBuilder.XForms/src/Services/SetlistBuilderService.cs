/*
 * Adds a setlist song to a setlist after a series of gates. An unavailable song prompts the user
 * to confirm adding it as a placeholder. Customized songs are sent to the chart service instead of
 * being added. Placeholder songs missing key, time or tempo get a popup to fill them in. Without a
 * target setlist ID, the song is parked in the navigation context cache and the setlist picker
 * opens; with an ID, the setlist service does the add.
 */
using static ChartBuilder.Core.App;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Pages;
using System.Threading.Tasks;
using ChartBuilder.Core.Services;

namespace ChartBuilder.XForms.Services
{
    public class SetlistBuilderService : ISetlistBuilderService
    {
        private readonly IChartService _chartService;
        private readonly ISetlistService _setlistService;

        public SetlistBuilderService(IChartService chartService, ISetlistService setlistService)
        {
            _chartService = chartService;
            _setlistService = setlistService;
        }

        /// <summary>
        /// Both public entry points forward the same arguments to one shared path, so they behave
        /// identically.
        /// </summary>
        public Task<bool> TryAddSongToSetlistAsync(SetlistSong setlistSong, int? setlistID = null, bool showPlaceholderWarningIfNecessary = true, bool showSuccessNotification = true)
            => AddSongToSetlistAsync(setlistSong, setlistID, showPlaceholderWarningIfNecessary, showSuccessNotification);

        public Task<bool> TryFilterContentHoldbackAndAddSongToSetlistAsync(SetlistSong setlistSong, int? setlistID = null, bool showPlaceholderWarningIfNecessary = true, bool showSuccessNotification = true)
            => AddSongToSetlistAsync(setlistSong, setlistID, showPlaceholderWarningIfNecessary, showSuccessNotification);

        private async Task<bool> AddSongToSetlistAsync(SetlistSong setlistSong, int? setlistID, bool showPlaceholderWarningIfNecessary, bool showSuccessNotification)
        {
            var success = false;
            var cancelAdd = false;
            // Only unavailable items of the Song content type trigger the request-and-confirm
            // step, and only when the caller allows the warning; the chart is requested before the
            // dialog opens.
            if (!setlistSong.Available
                && (setlistSong.ContentType == ChartContentType.DralalioChart)
                && showPlaceholderWarningIfNecessary)
            {
                await _chartService.RequestChartAsync(setlistSong.ContentID);
                var dialogResult = await UserNotifier.ShowOptionsDialogAsync(AppResources.AddPlaceholderSongToSetlistText, AppResources.ChartUnavailableText, AppResources.AddText, "Cancel", null);

                // Any answer other than the Add button text, including a dismissed dialog, cancels
                // the add.
                if (dialogResult != AppResources.AddText)
                {
                    cancelAdd = true;
                }
            }

            // Customized songs are never added through this path, even after the user confirmed
            // above; the chart is fetched with the song's own version, language and sections
            // instead.
            if (setlistSong.Status == SongStatus.Customized)
            {
                cancelAdd = true;
                await _chartService.GetChartAsync(setlistSong.ChartID, setlistSong.ContentType, setlistSong.Version, setlistSong.ContentID, setlistSong.ID, setlistSong.ChartLanguageID, false, false, setlistSong.Sections, false);
            }
            
            if (!cancelAdd)
            {
                // With no target setlist, success means the picker opened, not that the user later
                // chose a setlist.
                if (!setlistID.HasValue)
                {
                    var navContextId = NavigationContextCache.AddItem(setlistSong);
                    var args = new AddToSetlistNavigationArgs(navContextId);
                    await FormsApp.Navigation.NavigateToAsync("setlistPicker", args.ToNavigationArgs(), true);
                    success = true;
                }
                else
                {
                    var shouldAdd = true;
                    // A placeholder counts as incomplete when any one of key, time or tempo is
                    // still zero.
                    if (setlistSong.ContentType == ChartContentType.DralalioChart
                        && setlistSong.Status == SongStatus.Placeholder
                        && (setlistSong.KeyID == 0
                        || setlistSong.TimeID == 0
                        || setlistSong.Bpm == 0))
                    {
                        shouldAdd = false;

                        var (key, bpm, timeSignature) = await PlaceholderSettingsPopupPage.Show(setlistSong);
                        // Each value the popup returns turns the add back on and overwrites only
                        // its own fields. If only a tempo of 120 comes back, Bpm becomes 120,
                        // KeyID stays 0 and the song is still added. If nothing comes back, the
                        // add is skipped and false is returned.
                        if (key != null)
                        {
                            shouldAdd = true;
                            setlistSong.Key = key.Name;
                            setlistSong.KeyID = key.ID;
                            setlistSong.OriginalKey = key.Name;
                            setlistSong.OriginalKeyID = key.ID;
                        }
                        if (bpm.HasValue)
                        {
                            shouldAdd = true;
                            setlistSong.Bpm = bpm.Value;
                        }
                        if (timeSignature != null)
                        {
                            shouldAdd = true;
                            setlistSong.TimeSignature = timeSignature.Name;
                            setlistSong.TimeID = timeSignature.ID;
                        }
                    }

                    if (shouldAdd)
                    {
                        // success mirrors the service result, so a failed add returns false with
                        // no notification.
                        var result = await _setlistService.AddSetlistSongAsync(setlistID.Value, setlistSong, true);
                        success = result.IsSuccess;
                        if (success && showSuccessNotification)
                        {
                            await UserNotifier.ShowNotificationDialogAsync(AppResources.AddedToSetlistText, "res:addedCheckmark.svg", 300)
                                .ConfigureAwait(false);
                        }
                    }
                }
            }

            return success;
        }
    }
}
