namespace ChartBuilder.XForms.ViewModels
{
    public interface IDeveloperToolsViewModel : IViewModel
    {
    }
}
