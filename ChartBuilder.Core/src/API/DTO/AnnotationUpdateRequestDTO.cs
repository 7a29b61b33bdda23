namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationUpdateRequestDTO : AnnotationCreateRequestDTO
    {
        public AnnotationUpdateRequestDTO(int annotationID, int contentID, int chartLanguageID, int contentType)
            : base(contentID, chartLanguageID, contentType)
        {
            AnnotationID = annotationID;
        }

        public int AnnotationID { get; }
    }
}
