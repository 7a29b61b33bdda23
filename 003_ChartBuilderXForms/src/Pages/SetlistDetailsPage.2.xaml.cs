namespace ChartBuilder.XForms.Pages
{
    public partial class SetlistDetailsPage : MvvmContentPage
    {
    }
}
