/*
 * A three-valued vertical direction: None, Up or Down.
 */
namespace ChartBuilder.XForms.Controls
{
    /// <summary>
    /// Defines the relationship between the PanGestureRecognizer
    /// of PanCardView and SwipableDissmissPage.
    /// </summary>
    public enum DragDirection
    {
        None,
        Up,
        Down
    }
}
