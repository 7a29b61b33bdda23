namespace ChartBuilder.Core.API.DTO
{
    public class RegistrationRequestDTO
    {
        public RegistrationRequestDTO()
        {
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Organization { get; set; }
        public bool IsIndividual { get; set; }
    }
}
