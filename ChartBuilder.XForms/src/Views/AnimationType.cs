/*
 * Animation kinds for views. Translation is the first member, so it is the default value.
 */
namespace ChartBuilder.XForms.Views
{
    public enum AnimationType
    {
        Translation,
        Scale
    }
}
