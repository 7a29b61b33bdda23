namespace ChartBuilder.Core.API.DTO
{
    public class LanguageDTO
    {
        public LanguageDTO()
        {
        }

        public int ID { get; set; }
        public string Abbreviation { get; set; }
    }
}
