/*
 * A library catalog entry for a song, built on Subcategory and tagged with
 * SubcategoryType.Library. Besides its artist, album, key, language and playback details, it
 * decides whether it may join a setlist and turns itself into a SetlistSong.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class LibrarySong : Subcategory, IIdentity<int>
    {
        public LibrarySong()
            : base()
        {
            SubcategoryType = SubcategoryType.Library;
        }

        public int ChartLanguageID { get; set; }
        public int OriginalLanguageID { get; set; }

        public int ArtistID { get; set; }
        public string Artist { get; set; }

        public int AlbumID { get; set; }
        public string Album { get; set; }

        public int KeyID { get; set; }
        public string OriginalKey { get; set; }

        public bool HasChartAvailable { get; set; }

        public SongStatus Status { get; set; }

        public bool ShowPlaceholder { get; set; }

        public bool Purchased { get; set; }

        public string TimeSignature { get; set; }

        public decimal Bpm { get; set; }

        public ChartContentType ContentType { get; set; }
        public double Duration { get; set; }

        /// <summary>
        /// Title and AlbumUrl are read-only aliases of Name and ImageUrlThumb from the base class.
        /// </summary>
        public string Title => Name;
        public string AlbumUrl => ImageUrlThumb;
        public bool CanAddToSetlist
        {
            // The enum's zero value is accepted as well as Released, so a Status that was never
            // set still allows adding to a setlist.
            get { return Status == 0 || Status == SongStatus.Released; }
        }

        /// <summary>
        /// KeyID fills both KeyID and OriginalKeyID, and OriginalKey fills both Key and
        /// OriginalKey, so a new setlist song starts in its original key. SelectedLanguageID starts
        /// at OriginalLanguageID, and HasChartAvailable becomes Available.
        /// </summary>
        public SetlistSong AsSetlistSong()
        {
            return new SetlistSong
            {
                ContentID = ID,
                ContentType = ContentType,
                KeyID = KeyID,
                Available = HasChartAvailable,
                ShowPlaceholder = ShowPlaceholder,
                Title = Title,
                Bpm = Bpm,
                Artist = Artist,
                ImageUrlFull = ImageUrlFull,
                ImageUrlThumb = ImageUrlThumb,
                TimeSignature = TimeSignature,
                OriginalKeyID = KeyID,
                OriginalLanguageID = OriginalLanguageID,
                Key = OriginalKey,
                OriginalKey = OriginalKey,
                SelectedLanguageID = OriginalLanguageID,
                ChartLanguageID = ChartLanguageID,
                Duration = Duration,
                Status = Status
            };
        }
    }
}
