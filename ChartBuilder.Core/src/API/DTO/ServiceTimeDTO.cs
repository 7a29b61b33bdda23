using System;

namespace ChartBuilder.Core.API.DTO
{
    public class ServiceTimeDTO
    {
        public ServiceTimeDTO()
        {
        }

        public int ID { get; set; }
        public int ServiceTypeID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
