/*
 * Reports a chord or text that could not be moved from one key to another.
 */
using System;

namespace ChartBuilder.Core.Utility
{
    public class TransposingException : Exception
    {
        public string Text { get; }
        public string StartKey { get; }
        public string EndKey { get; }

        /// <summary>
        /// Built from the three properties on each read, so no message is passed to the base
        /// constructor.
        /// </summary>
        public override string Message => $"Unable to transpose {Text} from {StartKey} to {EndKey}";

        public TransposingException(string text, string startKey, string endKey)
        {
            Text = text;
            StartKey = startKey;
            EndKey = endKey;
        }
    }
}
