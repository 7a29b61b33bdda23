using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class CapoListResultDTO : ApiResultDTO
    {
        public CapoListResultDTO()
        {
            CapoList = new List<CapoDTO>();
        }

        public List<CapoDTO> CapoList { get; set; }
    }
}
