using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class ServiceTypeListResultDTO : ApiResultDTO
    {
        public ServiceTypeListResultDTO()
        {
            ServiceTypes = new List<ServiceTypeDTO>();
            ServiceTimes = new List<ServiceTimeDTO>();
        }

        public List<ServiceTypeDTO> ServiceTypes { get; set; }
        public List<ServiceTimeDTO> ServiceTimes { get; set; }
    }
}
