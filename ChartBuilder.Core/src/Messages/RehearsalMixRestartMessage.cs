/*
 * Data-free message; only its arrival is meaningful.
 */
namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixRestartMessage
    {
        public RehearsalMixRestartMessage()
        {
        }
    }
}
