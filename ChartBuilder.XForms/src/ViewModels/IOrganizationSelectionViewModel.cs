namespace ChartBuilder.XForms.ViewModels
{
    public interface IOrganizationSelectionViewModel : IViewModel
    {
    }
}
