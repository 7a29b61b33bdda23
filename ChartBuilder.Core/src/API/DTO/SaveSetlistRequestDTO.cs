using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class SaveSetlistRequestDTO : SetlistCopyRequestDTO
    {
        public SaveSetlistRequestDTO(int setlistID, string title, DateTime date, bool isPinned, bool projected, bool streamed, int serviceTypeID,
            string saveComment, SaveSetlistSongDTO[] songs, List<SetlistSongSectionDTO> sections)
            : base(setlistID, title, date, isPinned, projected, streamed, serviceTypeID)
        {
            SaveComment = saveComment;
            Songs = songs;
            Sections = sections;
        }

        [JsonProperty("comment")]
        public string SaveComment { get; }
        public SaveSetlistSongDTO[] Songs { get; }
        public List<SetlistSongSectionDTO> Sections { get; }
    }
}
