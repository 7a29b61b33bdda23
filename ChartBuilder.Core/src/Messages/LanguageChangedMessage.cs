/*
 * Reports the newly chosen language ID, which stays writable after construction.
 */
namespace ChartBuilder.Core.Messages
{
    public class LanguageChangedMessage
    {
        public LanguageChangedMessage(int languageID)
        {
            LanguageID = languageID;
        }

        public int LanguageID { get; set; }
    }
}
