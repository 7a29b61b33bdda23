/*
 * Asks for a scroll to a new section: forward when ScrollForward is true, otherwise backward.
 */
namespace ChartBuilder.Core.Messages
{
    public class ScrollToNewSectionMessage
    {
        public ScrollToNewSectionMessage(bool scrollForward)
        {
            ScrollForward = scrollForward;
        }

        public bool ScrollForward { get; }
    }
}
