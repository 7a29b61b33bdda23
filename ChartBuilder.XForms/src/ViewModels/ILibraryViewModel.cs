namespace ChartBuilder.XForms.ViewModels
{
    public interface ILibraryViewModel : IViewModel
    {
    }
}
