/*
 * Immutable float width and height pair; Rectangle stores its dimensions in one.
 */
namespace ChartBuilder.Core
{
    public struct Size
    {
        public float Width { get; private set; }
        public float Height { get; private set; }

        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}
