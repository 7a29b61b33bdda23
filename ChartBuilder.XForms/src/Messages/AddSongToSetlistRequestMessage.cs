/*
 * Builds the SetlistSong that a request to add a song to a setlist carries. There are six sources:
 * a Song, a LibrarySong, a Chart with a chosen key, a PurchasedChart, a CloudChart, or an existing
 * SetlistSong with a target setlist. Each constructor logs its source and then sets SetlistSong.
 * Only the last constructor also sets SetlistID, which otherwise stays null.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Messages;
using ChartBuilder.XForms.Extensions;
using Plugin.InAppBilling;

namespace ChartBuilder.XForms.Messages
{
    public class AddSongToSetlistRequestMessage
    {
        public AddSongToSetlistRequestMessage(Song song)
        {
            App.Logger().Trace($"Add to Setlist from song");

            // The song's default language supplies both the chart language ID and the language ID,
            // and the setlist song starts in the song's original key.
            var defaultLanguage = song.Languages.DefaultSongLanguage();
            SetlistSong = song.AsSetlistSong(defaultLanguage.ChartLanguageID, song.OriginalKeyID, defaultLanguage.ID);
        }

        public AddSongToSetlistRequestMessage(LibrarySong song)
        {
            App.Logger().Trace($"Add to Setlist from library");

            var setlistSong = song.AsSetlistSong();
            SetlistSong = setlistSong;
        }

        /// <summary>
        /// Chart provided is an Exchange chart, requires the Key type to determine the appropriate ContentID.
        /// </summary>
        public AddSongToSetlistRequestMessage(Chart chart, int keyID, string key)
        {
            App.Logger().Trace($"Add to Setlist from chart");

            // For a cloud chart the chart's own ID becomes the content ID; any other chart type
            // uses its song ID. Placeholder charts take artist, time ID and time signature from
            // their placeholder fields and count as available only when unlockable.
            var song = new SetlistSong
            {
                Duration = chart.Duration,
                ContentID = (chart.ChartType == Core.Enum.ChartContentType.CloudChart) ? chart.ID : chart.SongID,
                ContentType = chart.ChartType,
                KeyID = keyID,
                Key = key,
                ChartLanguageID = chart.ChartLanguageID,
                Available = !chart.IsPlaceholder || chart.Unlockable,
                OriginalKeyID = chart.OriginalKeyID,
                OriginalKey = chart.OriginalKey,
                SelectedLanguageID = chart.LanguageID,
                SelectedLanguageName = chart.SelectedLanguageName,
                ShowPlaceholder = chart.IsPlaceholder,
                Title = chart.Title,
                OriginalLanguageID = chart.LanguageID,
                Bpm = chart.Bpm,
                Artist = chart.IsPlaceholder ? chart.PlaceholderArtist : chart.Artist,
                ImageUrlFull = chart.ImageURLFull,
                ImageUrlThumb = chart.ImageURLThumb,
                TimeID = chart.IsPlaceholder ? chart.PlaceholderTimeID : chart.TimeID,
                TimeSignature = chart.IsPlaceholder ? chart.PlaceholderTimeSignature : chart.TimeSignature,
            };

            SetlistSong = song;
        }

        public AddSongToSetlistRequestMessage(PurchasedChart purchasedChart)
        {
            App.Logger().Trace($"Add to Setlist from purchased chart");

            // The purchased chart is first turned into a song so that it follows the same
            // default-language and AsSetlistSong path as the Song constructor, keyed to the
            // purchased chart's original key ID.
            var dralalioChart = purchasedChart.AsDralalioSong();

            var defaultLanguage = dralalioChart.Languages.DefaultSongLanguage();
            SetlistSong = dralalioChart.AsSetlistSong(defaultLanguage.ChartLanguageID, purchasedChart.OriginalKeyID, defaultLanguage.ID);
        }

        public AddSongToSetlistRequestMessage(CloudChart cloudChart)
        {
            App.Logger().Trace($"Add to Setlist from cloud chart");

            // Cloud charts are always marked available and start in their original key; the album
            // URL fills both the full and thumbnail image fields.
            var setlistSong = new SetlistSong
            {
                ContentID = cloudChart.ID,
                ContentType = Core.Enum.ChartContentType.CloudChart,
                KeyID = cloudChart.OriginalKeyID,
                Available = true,
                Artist = cloudChart.Artist,
                Bpm = cloudChart.Bpm,
                ShowPlaceholder = cloudChart.IsPlaceholder,
                ImageUrlFull = cloudChart.AlbumUrl,
                ImageUrlThumb = cloudChart.AlbumUrl,
                Key = cloudChart.OriginalKey,
                OriginalKeyID = cloudChart.OriginalKeyID,
                OriginalKey = cloudChart.OriginalKey,
                TimeSignature = cloudChart.TimeSignature,
                Title = cloudChart.Title
            };

            SetlistSong = setlistSong;
        }

        /// <summary>
        /// Used by new Setlist
        /// </summary>
        public AddSongToSetlistRequestMessage(SetlistSong setlistSong, int setlistID)
        {
            App.Logger().Trace($"Add to Setlist from setlist song");

            this.SetlistID = setlistID;
            this.SetlistSong = setlistSong;
        }

        public SetlistSong SetlistSong { get; private set; }

        /// <summary>
        /// Null unless the SetlistSong and setlist ID constructor was used.
        /// </summary>
        public int? SetlistID { get; set; }

        /// <summary>
        /// Defaults to true; callers can set it to false after construction.
        /// </summary>
        public bool ShowPlaceholderWarningIfNecessary { get; set; } = true;
    }
}
