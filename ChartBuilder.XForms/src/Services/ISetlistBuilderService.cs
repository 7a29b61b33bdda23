/*
 * A contract for adding a SetlistSong to a setlist. Each method returns a task whose bool reports
 * whether the add succeeded.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using GalaSoft.MvvmLight.Messaging;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Services
{
    /// <summary>
    /// Intended for multi-device support. Supports adding song payloads to setlists.
    /// </summary>
    public interface ISetlistBuilderService
    {
        /// <summary>
        /// setlistID defaults to null, and both flags default to true, so a call with just the song
        /// leaves the setlist unspecified and keeps both the placeholder warning and the success
        /// notification on.
        /// </summary>
        Task<bool> TryAddSongToSetlistAsync(SetlistSong setlistSong,
                                            int? setlistID = null,
                                            bool showPlaceholderWarningIfNecessary = true,
                                            bool showSuccessNotification = true);

        /// <summary>
        /// Takes the same parameters and defaults as TryAddSongToSetlistAsync, so callers can
        /// switch between the two without changing their arguments.
        /// </summary>
        Task<bool> TryFilterContentHoldbackAndAddSongToSetlistAsync(SetlistSong setlistSong,
                                                                                int? setlistID = null,
                                                                                bool showPlaceholderWarningIfNecessary = true,
                                                                                bool showSuccessNotification = true);
    }
}
