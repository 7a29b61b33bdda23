/*
 * Image kinds: Svg, Png and Lottie animations.
 */
namespace ChartBuilder.XForms.Extensions
{
    public enum ImageType
    {
        Svg,
        Png,
        Lottie
    }
}
