using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class SaveSetlistSongDTO
    {
        public SaveSetlistSongDTO(int id, WelroDexContentType contentType, int contentID, int keyID, int timeID, decimal bpm,
            int chartLanguageID, int order, int arrangementID, int arrangementVersion)
        {
            ID = id;
            ContentType = contentType;
            ContentID = contentID;
            KeyID = keyID;
            TimeID = timeID;
            Bpm = bpm;
            ChartLanguageID = chartLanguageID;
            Order = order;
            ArrangementID = arrangementID;
            ArrangementVersion = arrangementVersion;
        }

        [JsonProperty("setlistSongID")]
        public int ID { get; }
        public WelroDexContentType ContentType { get; }
        public int ContentID { get; }
        public int KeyID { get; }
        public int TimeID { get; }
        public decimal Bpm { get; }
        [JsonProperty("ClID")]
        public int ChartLanguageID { get; }
        public int Order { get; }
        public int ArrangementID { get; }
        public int ArrangementVersion { get; }
    }
}
