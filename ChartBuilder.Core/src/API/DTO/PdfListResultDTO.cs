using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class PdfListResultDTO : ApiResultDTO
    {
        public PdfListResultDTO()
        {
            Pdfs = new List<PdfListItemDTO>();
        }

        public List<PdfListItemDTO> Pdfs { get; set; }
    }
}
