namespace ChartBuilder.XForms.ViewModels
{
    public interface IAboutViewModel : IViewModel
    {
    }
}
