/*
 * Chart view model for a setlist, where both the setlist and its current chart are nullable and
 * may be absent.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistViewModel : IChartViewModel
    {
        Setlist? Setlist { get; }

        SetlistChart? CurrentChart { get; }

        void UpdateActiveChart(bool pageIsActive);
    }
}
