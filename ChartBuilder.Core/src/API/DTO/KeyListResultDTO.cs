using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class KeyListResultDTO : ApiResultDTO
    {
        public KeyListResultDTO()
        {
            Keys = new List<SongKeyDTO>();
        }

        public List<SongKeyDTO> Keys { get; set; }
    }
}
