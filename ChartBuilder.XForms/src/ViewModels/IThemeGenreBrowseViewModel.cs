namespace ChartBuilder.XForms.ViewModels
{
    public interface IThemeGenreBrowseViewModel : IBrowseViewModel
    {
    }
}
