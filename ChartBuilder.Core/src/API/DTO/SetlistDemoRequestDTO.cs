namespace ChartBuilder.Core.API.DTO
{
    public class SetlistDemoRequestDTO
    {
        public SetlistDemoRequestDTO(int siteID)
        {
            SiteID = siteID;
        }

        public int SiteID { get; }
    }
}
