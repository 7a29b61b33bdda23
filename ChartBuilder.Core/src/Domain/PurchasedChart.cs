/*
 * A chart the user has purchased, with its languages, key, version and purchase or promotion
 * dates. AsDralalioSong turns it into a Song marked as having a chart available.
 */
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class PurchasedChart
    {
        public PurchasedChart()
        {
            Languages = new List<SongLanguage>();
        }

        public int SongID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string AlbumUrl { get; set; }
        /// <summary>
        /// Get-only and set up in the constructor, so the list is never null, though its contents
        /// can be changed.
        /// </summary>
        public List<SongLanguage> Languages { get; }
        public int Version { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public DateTime? PlayOfTheWeekExpiration { get; set; }
        public DateTime? DatePurchased { get; set; }
        public bool ShowPlaceholder { get; set; }
        public double Duration { get; set; }

        /// <summary>
        /// AlbumUrl fills both the thumbnail and the full image URL. Version, DatePurchased and
        /// PlayOfTheWeekExpiration are not carried over.
        /// </summary>
        public Song AsDralalioSong()
        {
            var song = new Song
            {
                ID = SongID,
                Name = Title,
                ArtistName = Artist,
                HasChartAvailable = true,
                ImageUrlThumb = AlbumUrl,
                ImageUrlFull = AlbumUrl,
                OriginalKeyID = OriginalKeyID,
                OriginalKey = OriginalKey,
                ShowPlaceholder = ShowPlaceholder,
                Duration = Duration
            };

            // The song receives the same SongLanguage objects, not copies, so changes to a
            // language object are seen by both.
            song.Languages.AddRange(Languages);

            return song;
        }
    }
}
