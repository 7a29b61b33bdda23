/*
 * Preferences view model contract with a settable PDF-page flag and a synchronous settings save.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartPreferencesViewModel : IViewModel
    {
        bool IsActivePagePdf { get; set; }

        void SaveSettings();
    }
}
