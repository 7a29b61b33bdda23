/*
 * Reports a setlist song's new key as both a key ID and key text. ChartID defaults to 0 when not
 * given.
 */
namespace ChartBuilder.Core.Messages
{
    public class SetlistSongAttributesChangedMessage
    {
        public SetlistSongAttributesChangedMessage(int setlistSongID, int keyID, string key, int chartID = 0)
        {
            KeyID = keyID;
            Key = key;
            SetlistSongID = setlistSongID;
            ChartID = chartID;
        }

        public int SetlistSongID { get; }
        public int KeyID { get; }
        public string Key { get; set; }
        public int ChartID { get; set; }
    }
}
