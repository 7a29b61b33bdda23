namespace ChartBuilder.XForms.ViewModels
{
    public interface ISongBrowseListViewModel : IBrowseViewModel
    {
    }
}
