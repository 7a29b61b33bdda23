using System;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistListRequestDTO
    {
        public SetlistListRequestDTO(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public string Search { get; set; }
        public int? LanguageID { get; set; }
    }
}
