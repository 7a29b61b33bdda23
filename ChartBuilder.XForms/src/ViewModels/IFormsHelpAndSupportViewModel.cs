namespace ChartBuilder.XForms.ViewModels
{
    public interface IFormsHelpAndSupportViewModel : IViewModel
    {
    }
}
