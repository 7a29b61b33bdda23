/*
 * Base for chart annotations, tying each one to a section and content ID with a drawing tool and
 * hex color. IsHidden and ContentID are marked JsonIgnore, so they are left out when serialized.
 */
using Newtonsoft.Json;

namespace ChartBuilder.Core.Annotations
{
  public abstract class Annotation
  {
    public Annotation(DrawingTool drawingTool, string hexColor, int sectionID, int contentID)
    {
      SectionID = sectionID;
      ContentID = contentID;
      this.DrawingTool = drawingTool;
      this.HexColor = hexColor;
    }

    public abstract Annotation Clone();

    public int SectionID { get; }
    public DrawingTool DrawingTool { get; protected set; }
    public string HexColor { get; set; }

    [JsonIgnore]
    public bool IsHidden { get; set; }

    [JsonIgnore]
    public int ContentID { get; set; }
  }
}
