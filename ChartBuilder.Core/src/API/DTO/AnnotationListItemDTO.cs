using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationListItemDTO
    {
        public AnnotationListItemDTO()
        {
        }

        [JsonProperty("annotationID")]
        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
    }
}
