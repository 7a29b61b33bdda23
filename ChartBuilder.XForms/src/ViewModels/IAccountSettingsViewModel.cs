namespace ChartBuilder.XForms.ViewModels
{
    public interface IAccountSettingsViewModel : IViewModel
    {
    }
}
