using System.Collections.Generic;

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
  }
}
