/*
 * A delegate type for handlers that take a sender and TouchActionEventArgs.
 */
namespace ChartBuilder.XForms.Effects
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
