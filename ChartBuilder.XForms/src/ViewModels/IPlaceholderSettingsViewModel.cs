/*
 * Extends the base settings contract with an awaitable result that carries a key, an optional BPM
 * and a time signature.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IPlaceholderSettingsViewModel : IChartSettingsViewModelBase
    {
        Task<(Key key, int? bpm, TimeSignature timeSignature)> GetResultAsync();
    }
}
