/*
 * Packages what the rehearsal mix needs for one song: chart details, setlist and demo setlist song
 * IDs, duration, key, part, up-mix and arrangement settings, and optional sections. Song ID,
 * artist, title, full image URL and content type are read from the chart once at construction, so
 * later changes to the chart do not reach this message.
 */
namespace ChartBuilder.Core.Messages
{
    using ChartBuilder.Core.Domain;
    using ChartBuilder.Core.Enum;
    using System.Collections.Generic;

    public class UpdateRehearsalMixMessage
    {
        public UpdateRehearsalMixMessage(Chart chart, int setlistSongID, int demoSetlistSongID, double duration, int keyID, int partID, bool isUpMix, bool isDefaultArrangement, IReadOnlyCollection<SetlistSongSection> setlistSongSections = null)
        {
            // chart must not be null, since its members are read immediately. setlistSongSections
            // may be left null, which is its default.
            SongID = chart.SongID;
            SetlistSongID = setlistSongID;
            DemoSetlistSongID = demoSetlistSongID;
            Artist = chart.Artist;
            Title = chart.Title;
            Duration = duration;
            ImageURL = chart.ImageURLFull;
            KeyID = keyID;
            ChartType = chart.ChartType;
            PartID = partID;
            IsUpMix = isUpMix;
            IsDefaultArrangement = isDefaultArrangement;
            SetlistSongSections = setlistSongSections;
        }

        public int SongID { get; }
        public int SetlistSongID { get; }
        public int DemoSetlistSongID { get; }
        public string Artist { get; }
        public string Title { get; }
        public double Duration { get; }
        public string ImageURL { get; }
        public int KeyID { get; }
        public ChartContentType ChartType { get; }
        public int PartID { get; }
        public bool IsUpMix { get; }
        public bool IsDefaultArrangement { get; }
        public IReadOnlyCollection<SetlistSongSection> SetlistSongSections { get; }
    }
}
