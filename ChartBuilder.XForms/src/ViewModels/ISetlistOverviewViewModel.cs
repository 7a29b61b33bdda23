namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistOverviewViewModel : IViewModel
    {
    }
}
