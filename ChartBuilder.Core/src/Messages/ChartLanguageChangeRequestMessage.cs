/*
 * Requests a switch of chart language, given by chart language ID and its version number.
 */
namespace ChartBuilder.Core.Messages
{
    public class ChartLanguageChangeRequestMessage
    {
        public ChartLanguageChangeRequestMessage(int chartLanguageID, int version)
        {
            ChartLanguageID = chartLanguageID;
            Version = version;
        }

        public int ChartLanguageID { get; }
        public int Version { get; }
    }
}
