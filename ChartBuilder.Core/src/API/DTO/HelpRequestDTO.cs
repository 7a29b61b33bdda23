namespace ChartBuilder.Core.API.DTO
{
    public class HelpRequestDTO
    {
        public HelpRequestDTO()
        {
        }

        public string Email { get; set; }
        public string Sos { get; set; }
    }
}
