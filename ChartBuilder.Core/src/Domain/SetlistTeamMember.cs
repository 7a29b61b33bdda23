/*
 * Display record for a setlist team member's image, name and IsMoreTeamMember flag.
 */
namespace ChartBuilder.Core.Domain
{
    public class SetlistTeamMember
    {
        public string ImageURL { get; set; }
        public string Name { get; set; }
        public bool IsMoreTeamMember {  get; set; }
    }
}
