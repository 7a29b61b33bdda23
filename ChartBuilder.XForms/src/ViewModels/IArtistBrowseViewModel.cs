namespace ChartBuilder.XForms.ViewModels
{
    public interface IArtistBrowseViewModel : IBrowseViewModel
    {
    }
}
