/*
 * Asks for a setlist to be duplicated by ID. DeleteLocalOriginal is false by default and flags
 * whether the local original should also be removed.
 */
namespace ChartBuilder.Core.Messages
{
    public class DuplicateSetlistRequestedMessage
    {
        public DuplicateSetlistRequestedMessage(int setlistID, bool deleteLocalOriginal = false)
        {
            SetlistID = setlistID;
            DeleteLocalOriginal = deleteLocalOriginal;
        }

        public int SetlistID { get; }
        public bool DeleteLocalOriginal { get; }
    }
}
