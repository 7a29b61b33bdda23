/*
 * The stages of a touch: entering, pressing, moving, releasing, exiting or cancelling.
 */
namespace ChartBuilder.XForms.Effects
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
