/*
 * Adds asynchronous text search and a settable initialize-check override to the shared view model
 * contract.
 */
using System.Threading.Tasks;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IBrowseViewModel : IViewModel
    {
        Task SearchAsync(string searchText);

        bool OverrideInitializeCheck { get; set; }
    }
}
