/*
 * Carries a user's email address and description text for a help request.
 */
namespace ChartBuilder.Core.Domain
{
    public class HelpRequest
    {
        public string EmailAddress { get; set; }
        public string DescriptionText { get; set; }
    }
}
