/*
 * Base request naming a setlist by ID; the people requests extend it.
 */
namespace ChartBuilder.Core.API.DTO
{
    public class SetlistRequestDTO
    {
        public SetlistRequestDTO(int setlistID)
        {
            SetlistID = setlistID;
        }

        public int SetlistID { get; set; }
    }
}
