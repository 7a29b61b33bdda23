/*
 * Annotation colours with explicit values, where None is zero and so the default.
 */
namespace ChartBuilder.Core.Annotations
{
    public enum AnnotationColor
    {
        None=0,
        Red=1,
        Orange=2,
        Yellow=3,
        Green=4,
        Blue=5,
        Purple=6
    }
}
