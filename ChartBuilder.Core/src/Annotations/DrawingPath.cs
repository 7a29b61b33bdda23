using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.Core.Annotations
{
  public class DrawingPath
  {
    public DrawingPath()
    {
      Points = new List<Coordinate>();
    }

    public List<Coordinate> Points { get; set; }

    public string SvgPathData { get; set; }

    public void AddPoint(double X, double Y)
    {
      Points.Add(new Coordinate(X, Y));
    }

    /// <summary>
    /// A copy whose points sit offsetY higher: MovePoints(400) turns Y 500 into 100, and
    /// MovePoints(-400) turns it back. SvgPathData is copied unchanged.
    /// </summary>
    public DrawingPath MovePoints(double offsetY)
    {
      return new DrawingPath
      {
        Points = Points.Select(p => new Coordinate(p.X, p.Y - offsetY)).ToList(),
        SvgPathData = SvgPathData
      };
    }
  }
}
