namespace ChartBuilder.XForms.ViewModels
{
    public interface IFirstLaunchViewModel : IViewModel
    {
    }
}
