using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class LanguageListResultDTO : ApiResultDTO
    {
        public LanguageListResultDTO()
        {
            Languages = new List<LanguageDTO>();
        }

        public List<LanguageDTO> Languages { get; set; }
    }
}
