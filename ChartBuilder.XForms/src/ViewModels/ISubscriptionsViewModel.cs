namespace ChartBuilder.XForms.ViewModels
{
    public interface ISubscriptionsViewModel : IViewModel
    {
    }
}
