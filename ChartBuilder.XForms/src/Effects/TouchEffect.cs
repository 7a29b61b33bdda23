/*
 * Routing effect for touch input. Calling OnTouchAction raises TouchAction, with the element as
 * sender, and an immutable TouchActionEventArgs holding the pointer id, action type, location and
 * contact state.
 */
using System;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("ChartBuilder.TouchEffect")
        {
        }

        /// <summary>
        /// A plain flag kept on the effect and exposed as data alongside it.
        /// </summary>
        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { private set; get; }

        public TouchActionType Type { private set; get; }

        public Point Location { private set; get; }

        public bool IsInContact { private set; get; }
    }
}
