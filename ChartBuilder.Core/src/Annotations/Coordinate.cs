/*
 * Immutable 2D point whose equality allows a difference under 0.001 on each axis, so (1, 2) equals
 * (1.0005, 2). Equality is not transitive: X values 0, 0.0008 and 0.0016 make neighbouring points
 * equal but the two ends unequal.
 */
using System;

namespace ChartBuilder.Core.Annotations
{
  public struct Coordinate : IEquatable<Coordinate>
  {
    private const double _tolerance = 0.001;

    public Coordinate(double x, double y)
    {
      X = x;
      Y = y;
    }

    public double X { get; }
    public double Y { get; }

    public override bool Equals(object obj)
    {
      if (obj is Coordinate other)
      {
        return Equals(other);
      }
      return false;
    }

    public bool Equals(Coordinate other)
    {
      // Delegates to the == operator, so every equality path shares one tolerance check.
      return other == this;
    }

    public override int GetHashCode()
    {
      // Equality uses a tolerance, so only a constant hash stays consistent with it.
      return 0;
    }

    public override string ToString()
    {
      return $"({X}, {Y})";
    }

    public static bool operator ==(Coordinate first, Coordinate second)
    {
      return Math.Abs(first.X - second.X) < _tolerance && Math.Abs(first.Y - second.Y) < _tolerance;
    }

    public static bool operator !=(Coordinate first, Coordinate second)
    {
      return !(first == second);
    }
  }
}
