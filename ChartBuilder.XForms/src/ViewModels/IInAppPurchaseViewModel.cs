namespace ChartBuilder.XForms.ViewModels
{
    public interface IInAppPurchaseViewModel : IViewModel
    {
    }
}
