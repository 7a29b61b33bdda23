namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationListRequestDTO
    {
        public AnnotationListRequestDTO(int contentID, int chartLanguageID, int contentType)
        {
            ContentID = contentID;
            ChartLanguageID = chartLanguageID;
            ContentType = contentType;
        }

        public int ContentID { get; }
        public int ChartLanguageID { get; }
        public int ContentType { get; }
    }
}
