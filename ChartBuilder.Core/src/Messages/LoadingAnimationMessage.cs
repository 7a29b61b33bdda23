/*
 * Shows or hides a loading indicator with header text, body text and a progress fraction.
 */
namespace ChartBuilder.Core.Messages
{
    using System;

    public class LoadingAnimationMessage
    {
        public LoadingAnimationMessage(bool show, string headerMessage = "", string message = "", float currentProgress = 0, float totalCount = 0)
        {
            Show = show;
            HeaderMessage = headerMessage;
            Message = message;

            // For example, 3 of 12 gives 0.25. A total within EPSILON of zero yields 0 instead of
            // dividing.
            TotalProgress = Math.Abs(totalCount) < Constants.EPSILON ? 0 : currentProgress / totalCount;
        }

        public bool Show { get; }
        public string HeaderMessage { get; }
        public string Message { get; }
        public float TotalProgress { get; }
    }
}
