/*
 * Carries one SetListPageAction for the setlist page.
 */
namespace ChartBuilder.Core.Messages
{
    public class SetlistPageMessage
    {
        public SetListPageAction SetlistPageAction { get; }

        public SetlistPageMessage(SetListPageAction setlistPageSetlistPageAction)
        {
            SetlistPageAction = setlistPageSetlistPageAction;
        }
    }
}
