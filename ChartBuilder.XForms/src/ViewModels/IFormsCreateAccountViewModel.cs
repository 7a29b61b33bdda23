namespace ChartBuilder.XForms.ViewModels
{
    public interface IFormsCreateAccountViewModel : IViewModel
    {
    }
}
