/*
 * Messages sent to keep playback in sync, as JSON objects. The base class holds the type
 * discriminator, serialized as "type", and each subclass constructor sets it to its constant from
 * MessageTypes. Heartbeat carries both the current section position and the setlist identity; the
 * other messages carry only what their event needs.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.Domain
{
    public class PlaybackSyncMessage
    {
        /// <summary>
        /// These strings are the values written to "type"; a reader matches on them to pick a
        /// message class.
        /// </summary>
        public class MessageTypes
        {
            public const string Heartbeat = "heartbeat";
            public const string NextSection = "nextSection";
            public const string StartedSection = "startedSection";
            public const string NewSong = "newSong";
            public const string NewSetlist = "newSetlist";
        }

        /// <summary>
        /// Only this property has an explicit JSON name; the others keep their C# names unless
        /// serializer settings change them.
        /// </summary>
        [JsonProperty("type")]
        public string MessageType { get; set; }
    }

    /// <summary>
    /// Heartbeat combines the section position fields of NextSection with the setlist fields of
    /// NewSetlist in one message.
    /// </summary>
    public class PlaybackSyncSetlistHeartbeatMessage : PlaybackSyncMessage
    {
        public PlaybackSyncSetlistHeartbeatMessage()
        {
            MessageType = MessageTypes.Heartbeat;
        }

        public int SetlistSongID { get; set; }
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
        public int SetlistID { get; set; }
        public int SetlistVersion { get; set; }
        public bool IsDemo { get; set; }
    }

    public class PlaybackSyncNextSectionMessage : PlaybackSyncMessage
    {
        public PlaybackSyncNextSectionMessage()
        {
            MessageType = MessageTypes.NextSection;
        }

        public int SetlistSongID { get; set; }
        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
    }

    /// <summary>
    /// StartedSection carries no SetlistSongID, only the section identifiers.
    /// </summary>
    public class PlaybackSyncStartedSectionMessage : PlaybackSyncMessage
    {
        public PlaybackSyncStartedSectionMessage()
        {
            MessageType = MessageTypes.StartedSection;
        }

        public int SetlistSongSectionID { get; set; }
        public int SongSectionID { get; set; }
    }

    public class PlaybackSyncNewSongMessage : PlaybackSyncMessage
    {
        public PlaybackSyncNewSongMessage()
        {
            MessageType = MessageTypes.NewSong;
        }

        public int SetlistSongID { get; set; }
    }

    public class PlaybackSyncNewSetlistMessage : PlaybackSyncMessage
    {
        public PlaybackSyncNewSetlistMessage()
        {
            MessageType = MessageTypes.NewSetlist;
        }

        public int SetlistID { get; set; }
        public int SetlistVersion { get; set; }
        public bool IsDemo { get; set; }
    }
}
