namespace ChartBuilder.XForms.ViewModels
{
    public interface IAdsViewModel
    {
    }
}
