using ChartBuilder.Core.Enum;
using Newtonsoft.Json;

namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationResultDTO : ApiResultDTO
    {
        public AnnotationResultDTO()
        {
        }

        public int AnnotationID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public int ContentID { get; set; }
        public int ChartLanguageID { get; set; }
        public int ContentType { get; set; }
        public string Annotation { get; set; }

        [JsonIgnore]
        public ChartContentType ChartContentType => ((WelroDexContentType)ContentType).AsChartContentType();
    }
}
