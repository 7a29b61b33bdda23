namespace ChartBuilder.Core.API.DTO
{
    public class ServiceTypeDTO
    {
        public ServiceTypeDTO()
        {
        }

        public int ID { get; set; }
        public string Title { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
    }
}
