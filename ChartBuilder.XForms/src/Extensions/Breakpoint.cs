/*
 * Each member holds an explicit integer, rising from 320 to 1024, so ordering comparisons work
 * after an int cast.
 */
namespace ChartBuilder.XForms.Extensions
{
    public enum Breakpoint
    {
        ExtraSmall = 320,
        Small = 375,
        Medium = 480,
        Large = 768,
        ExtraLarge = 1024,
    }
}
