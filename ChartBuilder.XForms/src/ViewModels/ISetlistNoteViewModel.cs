namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistNoteViewModel : IViewModel
    {
    }
}
