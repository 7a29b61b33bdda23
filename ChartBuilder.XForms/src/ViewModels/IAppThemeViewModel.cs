namespace ChartBuilder.XForms.ViewModels
{
    public interface IAppThemeViewModel : IViewModel
    {
    }
}
