namespace ChartBuilder.XForms.ViewModels
{
    public interface IAlbumViewModel : IViewModel
    {
    }
}
