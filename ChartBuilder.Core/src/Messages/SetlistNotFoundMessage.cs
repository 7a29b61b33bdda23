/*
 * Reports that the setlist with this ID was not found.
 */
namespace ChartBuilder.Core.Messages
{
    public class SetlistNotFoundMessage
    {
        public SetlistNotFoundMessage(int setlistID)
        {
            SetlistID = setlistID;
        }

        public int SetlistID { get; set; }
    }
}
