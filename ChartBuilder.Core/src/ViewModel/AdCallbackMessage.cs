/*
 * Both flags are nullable, so a sender can leave either one unset.
 */
namespace ChartBuilder.Core.ViewModel
{
    public class AdCallbackMessage
    {
        public bool? CloseAd { get; set; }
        public bool? ShowClose { get; set; }
    }
}
