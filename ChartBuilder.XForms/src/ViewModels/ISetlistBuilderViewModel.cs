namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistBuilderViewModel : IViewModel
    {
    }
}
