namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationCreateRequestDTO : AnnotationListRequestDTO
    {
        public AnnotationCreateRequestDTO(int contentID, int chartLanguageID, int contentType)
            : base(contentID, chartLanguageID, contentType)
        {
        }

        public string Title { get; set; }
        public string Annotation { get; set; }
    }
}
