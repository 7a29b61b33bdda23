namespace ChartBuilder.XForms.ViewModels
{
    public interface IRequestAChartViewModel : IViewModel
    {
    }
}
