/*
 * Tools available for annotations: pen, highlighter, eraser or text entry.
 */
namespace ChartBuilder.Core.Annotations
{
    public enum DrawingTool
    {
        Pen,
        Highlighter,
        Eraser,
        TextEntry
    }

}
