/*
 * Read-only flags that tell the setlist details view whether pinning is allowed and whether the
 * CSL header, subscription info and toggles appear.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistDetailsViewModel : IViewModel
    {
        bool CanPinSetlist { get; }

        bool CSLHeaderIsShowing { get; }

        bool CSLSubscriptionInfoIsShowing { get; }

        bool CSLTogglesAreShowing { get; }
    }
}
