/*
 * Team member of a setlist, with a name and three image URL fields.
 */
namespace ChartBuilder.Core.API.DTO
{
    public class SetlistTeamMemberDTO
    {
        public SetlistTeamMemberDTO()
        {
        }

        public string ImageUrl { get; set; }
        public string Name { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
    }
}
