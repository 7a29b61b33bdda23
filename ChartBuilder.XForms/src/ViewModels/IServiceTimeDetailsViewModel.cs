namespace ChartBuilder.XForms.ViewModels
{
    public interface IServiceTimeDetailsViewModel : IViewModel
    {
    }
}
