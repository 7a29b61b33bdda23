using ChartBuilder.Core;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Messages;

namespace ChartBuilder.XForms.Services
{
    /// <summary>
    /// Listens, from construction on, for add-to-setlist requests and hands each to the setlist
    /// builder service. It passes the message's song, setlist ID and placeholder-warning flag,
    /// along with a fixed true.
    /// </summary>
    public class AddToSetlistRequestListener
    {
        private readonly ISetlistBuilderService _setlistBuilderService;

        public AddToSetlistRequestListener(ISetlistBuilderService setlistBuilderService)
        {
            _setlistBuilderService = setlistBuilderService;

            App.Messenger.Register<AddSongToSetlistRequestMessage>(this, OnSetlistAddSongRequest);
        }

        /// <summary>
        /// Async void handler, so the messenger does not wait for the add to finish.
        /// </summary>
        private async void OnSetlistAddSongRequest(AddSongToSetlistRequestMessage message)
        {
            await _setlistBuilderService.TryFilterContentHoldbackAndAddSongToSetlistAsync(message.SetlistSong, message.SetlistID, message.ShowPlaceholderWarningIfNecessary, true);
        }
    }
}
