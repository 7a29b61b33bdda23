namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationRenameRequestDTO : AnnotationRequestDTO
    {
        public AnnotationRenameRequestDTO(int annotationID, int contentID, int chartLanguageID, int contentType, string title)
            : base(annotationID, contentID, chartLanguageID, contentType)
        {
            Title = title;
        }

        public string Title { get; }
    }
}
