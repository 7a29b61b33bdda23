/*
 * Immutable per-side insets in float units, with a total for each axis.
 */
namespace ChartBuilder.Core
{
    public struct Thickness
    {
        public float Left { get; private set; }
        public float Top { get; private set; }
        public float Right { get; private set; }
        public float Bottom { get; private set; }

        public float HorizontalThickness => Left + Right;
        public float VerticalThickness => Top + Bottom;

        public Thickness(float uniformSize)
            : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        /// <summary>
        /// The horizontal size goes to Left and Right and the vertical size to Top and Bottom:
        /// Thickness(4, 2) gives HorizontalThickness 8 and VerticalThickness 4.
        /// </summary>
        public Thickness(float horizontalSize, float verticalSize)
            : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(float left, float top, float right, float bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
