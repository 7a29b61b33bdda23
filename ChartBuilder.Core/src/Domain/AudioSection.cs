/*
 * Holds a timed audio range tied to a song section, along with its setlist section ID and its
 * light and dark colors; the Copy overloads return new values with changed bounds or a changed
 * setlist ID.
 */
namespace ChartBuilder.Core.Domain
{
    public struct AudioSection
    {
        public AudioSection(long startMillis, long endMillis, int songSectionID, int setlistSongSectionID, string colorLight, string colorDark)
        {
            StartMillis = startMillis;
            EndMillis = endMillis;
            // Adds one only when the range starts after zero: 0 to 999 gives 999, while 1000 to
            // 1999 gives 1000.
            LengthMillis = endMillis - startMillis + (startMillis > 0 ? 1 : 0);
            SongSectionID = songSectionID;
            SetlistSongSectionID = setlistSongSectionID;
            ColorLight = colorLight;
            ColorDark = colorDark;
        }

        public long StartMillis { get; }
        public long EndMillis { get; }
        public long LengthMillis { get; }
        public int SongSectionID { get; }
        public int SetlistSongSectionID { get; set; }
        public string ColorLight { get; set; }
        public string ColorDark { get; set; }

        /// <summary>
        /// Keeps the IDs and colors and recomputes LengthMillis from the new bounds.
        /// </summary>
        public AudioSection Copy(long startMillis, long endMillis)
        {
            return new AudioSection(startMillis, endMillis, SongSectionID, SetlistSongSectionID, ColorLight, ColorDark);
        }

        public AudioSection Copy(int setlistSongSectionID)
        {
            return new AudioSection(StartMillis, EndMillis, SongSectionID, setlistSongSectionID, ColorLight, ColorDark);
        }
    }
}
