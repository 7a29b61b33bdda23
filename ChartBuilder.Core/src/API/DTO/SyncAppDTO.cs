using System;

namespace ChartBuilder.Core.API.DTO
{
    public class SyncAppDTO
    {
        public SyncAppDTO()
        {
        }

        public string UserName { get; set; }
        public string Ip { get; set; }
        public int SetlistID { get; set; }
        public int SetlistDemoID { get; set; }
        public string SetlistName { get; set; }
        public DateTime SetlistDate { get; set; }
        public int SetlistVersion { get; set; }
        public string PlaybackHostDevice { get; set; }
    }
}
