namespace ChartBuilder.XForms.ViewModels
{
    public interface ILoginViewModel : IViewModel
    {
    }
}
