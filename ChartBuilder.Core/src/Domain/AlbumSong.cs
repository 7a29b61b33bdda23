/*
 * Describes one track within an album and builds a Song from it, combining the track's own fields
 * with the album's title, artist and images.
 */
using ChartBuilder.Core.Enum;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class AlbumSong
    {
        public AlbumSong()
        {
            Languages = new List<SongLanguage>();
        }

        public int SongID { get; set; }

        public int Order { get; set; }

        public string Title { get; set; }

        public double Duration { get; set; }
        
        public bool HasChartAvailable { get; set; }

        public bool ShowPlaceholder { get; set; }

        /// <summary>
        /// Get-only and created in the constructor, so entries are added to the existing list
        /// rather than the list being replaced.
        /// </summary>
        public List<SongLanguage> Languages { get; }

        public int OriginalKeyID { get; set; }

        public string OriginalKey { get; set; }

        public decimal Bpm { get; set; }

        public string TimeSignature { get; set; }

        public SongStatus Status { get; set; }
        /// <summary>
        /// True for the released status and for the enum's default value, so a song whose status
        /// was never set still counts as addable.
        /// </summary>
        public bool CanAddToSetlist => Status == default(SongStatus) || Status == SongStatus.Released;


        public Song AsSong(AlbumDetail album)
        {
            var song = new Song
            {
                ID = SongID,
                AlbumID = album.ID,
                AlbumName = album.Title,
                ImageUrlFull = album.ImageURLFull,
                ImageUrlThumb = album.ImageURLThumb,
                Name = Title,
                HasChartAvailable = HasChartAvailable,
                ShowPlaceholder = ShowPlaceholder,
                ArtistName = album.Artist,
                OriginalKeyID = OriginalKeyID,
                OriginalKey = OriginalKey,
                Bpm = Bpm,
                TimeSignature = TimeSignature,
                Duration = Duration,
                Status = Status
            };
            // Languages is not set in the initializer; this track's entries are appended to the
            // new song's list here instead.
            song.Languages.AddRange(Languages);
            return song;
        }
    }
}
