/*
 * Signals that a purchase is required. Three display flags, each false unless set, tell the
 * purchase screen what to hide or show.
 */
namespace ChartBuilder.Core.Messages
{
    public class InAppPurchaseRequiredMessage
    {
        public InAppPurchaseRequiredMessage(bool hideSPB = false, bool hideRMix = false, bool showSkipForNow = false)
        {
            HideSPB = hideSPB;
            HideRMix = hideRMix;
            ShowSkipForNow = showSkipForNow;
        }

        public bool HideSPB { get; }
        public bool HideRMix { get; }
        public bool ShowSkipForNow { get; }
    }
}
