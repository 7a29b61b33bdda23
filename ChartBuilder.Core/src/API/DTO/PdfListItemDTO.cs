namespace ChartBuilder.Core.API.DTO
{
    public class PdfListItemDTO
    {
        public PdfListItemDTO()
        {
        }

        public int ID { get; set; }
        public string Description { get; set; }
        public int KeyID { get; set; }
        public string Key { get; set; }
        public string Part { get; set; }
    }
}
