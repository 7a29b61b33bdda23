namespace ChartBuilder.Core.API.DTO
{
    public class CreateResultDTO : ApiResultDTO
    {
        public CreateResultDTO()
        {
        }

        public int? ID { get; set; }
    }
}
