/*
 * Text annotation whose drawing tool the constructor sets to TextEntry. Clone builds a new one
 * from the same values; Position is a struct and Text is a string, so the clone shares nothing
 * mutable.
 */
namespace ChartBuilder.Core.Annotations
{
  public class TextAnnotation : Annotation
  {
    public TextAnnotation(string text, float fontSize, Coordinate position, string hexColor, int sectionID, int contentID): base(DrawingTool.TextEntry, hexColor, sectionID, contentID)
    {
      this.Text = text;
      this.FontSize = fontSize;
      this.Position = position;
    }

    public string Text { get; set; }
    public float FontSize { get; set; }
    public Coordinate Position { get; set; }

    public override Annotation Clone()
    {
      return new TextAnnotation(Text, FontSize, Position, HexColor, SectionID, ContentID);
    }
  }
}
