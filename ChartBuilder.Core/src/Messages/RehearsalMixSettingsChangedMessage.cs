/*
 * Reports changed rehearsal mix settings: the selected part ID and the up-mix flag.
 */
namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixSettingsChangedMessage
    {
        public int PartID { get; }
        public bool IsUpMix { get; }

        public RehearsalMixSettingsChangedMessage(int partID, bool isUpMix)
        {
            PartID = partID;
            IsUpMix = isUpMix;
        }
    }
}
