/*
 * Freehand annotation holding a drawing path and stroke width. Clone copies the other values but
 * passes the same DrawingPath object, so changing its Points affects both copies.
 */
namespace ChartBuilder.Core.Annotations
{
  public class DrawingAnnotation : Annotation
  {
    public DrawingAnnotation(DrawingPath path, DrawingTool drawingTool, string hexColor, float strokeWidth, int sectionID, int contentID) : base(drawingTool, hexColor, sectionID, contentID) {
      Path = path;
      StrokeWidth = strokeWidth;
    }

    public DrawingPath Path { get; set; }
    public float StrokeWidth { get; set; }

    public override Annotation Clone()
    {
      return new DrawingAnnotation(Path, this.DrawingTool, this.HexColor, this.StrokeWidth, this.SectionID, this.ContentID);
    }
  }
}
