namespace ChartBuilder.XForms.ViewModels
{
    public interface IServiceTimesViewModel : IViewModel
    {
    }
}
