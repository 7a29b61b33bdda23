/*
 * Carries a single audio controls event type, fixed when the event is created.
 */
namespace ChartBuilder.Core.Services
{
    public class AudioControlsEvent
    {
        public AudioControlsEventType Type { get; }

        public AudioControlsEvent(AudioControlsEventType type) => Type = type;
    }
}
