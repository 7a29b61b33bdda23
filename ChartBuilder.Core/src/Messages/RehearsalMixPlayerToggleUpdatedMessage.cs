/*
 * Reports whether the rehearsal mix player is now enabled.
 */
namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixPlayerToggleUpdatedMessage
    {
        public bool IsEnabled { get; }

        public RehearsalMixPlayerToggleUpdatedMessage(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
