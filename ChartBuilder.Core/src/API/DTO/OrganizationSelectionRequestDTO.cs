namespace ChartBuilder.Core.API.DTO
{
    public class OrganizationSelectionRequestDTO
    {
        public OrganizationSelectionRequestDTO()
        {
        }

        public int CustomerID { get; set; }
    }
}
