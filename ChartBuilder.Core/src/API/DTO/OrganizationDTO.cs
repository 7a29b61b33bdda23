namespace ChartBuilder.Core.API.DTO
{
    public class OrganizationDTO
    {
        public OrganizationDTO()
        {
        }

        public int CustomerID { get; set; }
        public string Title { get; set; }
        public string AvatarUrl { get; set; }
        public int OwnerUserID { get; set; }
    }
}
