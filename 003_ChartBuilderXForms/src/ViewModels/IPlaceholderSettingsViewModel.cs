using System.Threading.Tasks;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IPlaceholderSettingsViewModel : IChartSettingsViewModelBase
    {
        Task<(Key Key, int? Capo, TimeSignature TimeSignature)> GetResultAsync();
    }
}
