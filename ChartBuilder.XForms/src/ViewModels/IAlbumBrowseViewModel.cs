namespace ChartBuilder.XForms.ViewModels
{
    public interface IAlbumBrowseViewModel : IBrowseViewModel
    {
    }
}
