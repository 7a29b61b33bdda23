using Newtonsoft.Json;
using System;

namespace ChartBuilder.Core.API.DTO
{
    public class SetlistCreateRequestDTO
    {
        public SetlistCreateRequestDTO(DateTime date, string title)
        {
            Date = date;
            Title = title;
        }

        [JsonProperty("dateSetlist")]
        public DateTime Date { get; }
        public string Title { get; }
        public string Tag { get; set; }
        [JsonProperty("notes")]
        public string Description { get; set; }
        [JsonProperty("pinned")]
        public bool IsPinned { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
        public int ServiceTypeID { get; set; }
        public ServiceTimeDTO[] Times { get; set; }
    }
}
