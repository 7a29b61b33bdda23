using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class PlaybackSyncDiscoverResultDTO : ApiResultDTO
    {
        public PlaybackSyncDiscoverResultDTO()
        {
            SyncApps = new List<SyncAppDTO>();
        }

        public List<SyncAppDTO> SyncApps { get; set; }
    }
}
