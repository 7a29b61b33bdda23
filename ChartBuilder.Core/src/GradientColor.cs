/*
 * Immutable pair of start and end colours that contains no interpolation logic.
 */
namespace ChartBuilder.Core
{
    public struct GradientColor
    {
        public GradientColor(Color start, Color end)
        {
            Start = start;
            End = end;
        }

        public Color Start { get; }
        public Color End { get; }
    }
}
