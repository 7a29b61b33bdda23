namespace ChartBuilder.Core.API.DTO
{
    public class PdfChartResultDTO : ApiResultDTO
    {
        public PdfChartResultDTO()
        {
        }

        public string PdfChartUrl { get; set; }
    }
}
