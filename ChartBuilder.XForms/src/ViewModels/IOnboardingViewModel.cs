namespace ChartBuilder.XForms.ViewModels
{
    public interface IOnboardingViewModel : IViewModel
    {
    }
}
