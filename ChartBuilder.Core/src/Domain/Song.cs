using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class Song : Subcategory, IIdentity<int>
    {
        public Song ( )
        {
            Languages = new List<SongLanguage>();
            SubcategoryType = SubcategoryType.Songs;
        }
        public int ArtistID { get; set; }
        public string ArtistName { get; set; }
        public int AlbumID { get; set; }
        public string AlbumName { get; set; }
        public List<SongLanguage> Languages { get; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public bool HasChartAvailable { get; set; }
        public SongStatus Status { get; set; }
        public bool ShowPlaceholder { get; set; }
        public int TimeID { get; set; }
        public string TimeSignature { get; set; }
        public decimal Bpm { get; set; }
        public double Duration { get; set; }

        public bool CanAddToSetlist => Status == SongStatus.Production || Status == SongStatus.Released;

        /// <summary>
        /// Creates an object that encapsulate all of the metadata associated with a specific instance of this song
        /// </summary>
        /// <param name="chartID">The ID that the user has selected for charting.</param>
        /// <param name="keyID">The ID of the key in which the user wants to use this song.</param>
        /// <returns>A SetlistSong object the represents this songs ID, and the selected LanguageID and KeyID</returns>
        public SetlistSong AsSetlistSong ( int chartID, int keyID, int languageID )
        {
            return new SetlistSong
            {
                ContentType = ChartContentType.DralalioChart,
                ContentID = this.ID,
                KeyID = keyID,
                ChartLanguageID = chartID,
                Artist = ArtistName,
                Available = HasChartAvailable,
                Bpm = Bpm,
                ImageUrlFull = ImageUrlFull,
                ImageUrlThumb = ImageUrlThumb,
                OriginalKey = OriginalKey,
                OriginalKeyID = OriginalKeyID,
                Key = OriginalKey,
                OriginalLanguageID = languageID,
                SelectedLanguageID = languageID,
                ShowPlaceholder = ShowPlaceholder,
                Status = Status,
                TimeID = TimeID,
                TimeSignature = TimeSignature,
                Title = Name ,
                Duration = Duration
            };
        }
    }
}
