/*
 * Immutable axis-aligned rectangle in float units, built from an origin and a Size. Bottom and
 * Right add height and width to the origin, so Bottom is the larger y value. Equality allows tiny
 * floating-point differences.
 */
using System;

namespace ChartBuilder.Core
{
	public struct Rectangle
    {
        const double TinyDecimal = 1e-05;

        readonly Size _size;

        public float X { get; private set; }
        public float Y { get; private set; }

        public float Width => _size.Width;
        public float Height => _size.Height;
        public float Top => Y;
        /// <summary>
        /// Rectangle(10, 20, 100, 50) gives Right 110 and Bottom 70.
        /// </summary>
        public float Bottom => Y + Height;
        public float Right => X + Width;
        public float Left => X;

        public Rectangle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
            _size = new Size(width, height);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Rectangle))
            {
                return false;
            }

            var other = (Rectangle)obj;

            // Each component must differ by less than 1e-05: X values of 1.000001 and 1.0 compare
            // equal, while 1.0001 and 1.0 do not.
            return Math.Abs(X - other.X) < TinyDecimal
                && Math.Abs(Y - other.Y) < TinyDecimal
                && Math.Abs(Width - other.Width) < TinyDecimal
                && Math.Abs(Height - other.Height) < TinyDecimal;
        }

        public override int GetHashCode()
        {
            // Equality allows a tolerance, so only a constant hash keeps equal rectangles together.
            return 0;
        }

        public override string ToString()
        {
            return string.Format("Width={0}, Height={1}", Width, Height);
        }
    }
}
