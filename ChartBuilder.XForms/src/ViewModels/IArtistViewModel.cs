namespace ChartBuilder.XForms.ViewModels
{
    public interface IArtistViewModel : IViewModel
    {
    }
}
