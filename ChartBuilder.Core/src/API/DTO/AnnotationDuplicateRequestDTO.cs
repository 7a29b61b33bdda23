namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationDuplicateRequestDTO : AnnotationUpdateRequestDTO
    {
        public AnnotationDuplicateRequestDTO(int annotationID, int contentID, int chartLanguageID, int contentType)
            : base(annotationID, contentID, chartLanguageID, contentType)
        {
        }
    }
}
