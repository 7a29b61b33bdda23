/*
 * Section position of top, complete or bottom, with Top as the default.
 */
namespace ChartBuilder.Core.Enum
{
    public enum SectionType
    {
        Top,
        Complete,
        Bottom
    }
}
